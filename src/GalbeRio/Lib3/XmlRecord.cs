/*
 * Wraps a LINQ to XML element in a record object so callers can navigate, query and edit a tree
 * without a null check at each step. A lookup that finds nothing returns a record whose element is
 * null, and Exists reports that. Record, Records, Descendants, XPathRecord and ToString then give
 * empty results instead of throwing. Field access goes through an XmlValue created per call over
 * the current element. XmlRecords wraps a lazy element sequence and hands out a fresh XmlRecord
 * per item, while XmlFile ties a root record to a file path and encoding for loading and saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;

namespace GalbeRio.Lib3
{
    internal class XmlRecord
    {
        /// <summary>
        /// The wrapped element; it is null after Delete, ReplaceWithContents or ReplaceWithText, or
        /// when a lookup found nothing.
        /// </summary>
        protected XElement _element;
        public static string NullValue = null;
        /// <summary>
        /// Only plain names (a letter or underscore, then letters, digits or underscores, in any
        /// case) are looked up as child element names; IsXPath treats anything else as XPath.
        /// </summary>
        private static Regex _validName = new Regex("^[a-z_][a-z0-9_]*$", RegexOptions.IgnoreCase);

        #region Constructors

        /// <summary>
        /// Creates an empty record whose Exists is false; the lookups return it as their not-found
        /// result.
        /// </summary>
        public XmlRecord() { }

        public XmlRecord(XElement element)
        {
            _element = element;
        }

        /// <summary>
        /// Shares the other record's element rather than copying it, so edits through either
        /// wrapper touch the same node.
        /// </summary>
        public XmlRecord(XmlRecord record)
        {
            _element = record._element;
        }

        /// <summary>
        /// Builds a new element and fills it from args in order: an XmlValue sets a field, records
        /// and record sequences are added as children, and nulls are skipped. LINQ to XML copies an
        /// added element that already has a parent, so children taken from another tree are copied
        /// and that tree stays unchanged.
        /// </summary>
        public XmlRecord(XName name, params object[] args)
        {
            _element = new XElement(name);
            foreach (var o in args)
                if (o != null)
                {
                    if (o is XmlValue)
                    {
                        var val = (XmlValue) o;
                        this[val.FieldName] = val.FieldValue;
                    }
                    else if (o is XmlRecord)
                    {
                        var child = (XmlRecord) o;
                        _element.Add(child._element);
                    }
                    else if (o is IEnumerable<XmlRecord>)
                    {
                        var recs = (IEnumerable<XmlRecord>) o;
                        foreach (var r in recs)
                        {
                            _element.Add(r._element);
                        }
                    }
                    else if (o.ToString() != "")
                    {
                        // o must be XML
                        var tmp = new XElement("TEMP", o);
                        // Takes the node that the temporary wrapper produced from o; only its
                        // first node is kept.
                        _element.Add(tmp.FirstNode);
                    }
                }
        }

        public static XmlRecord Parse(string xml)
        {
            return new XmlRecord(XElement.Parse(xml));
        }

        #endregion

        #region Public properties and methods

        /// <summary>
        /// Each get returns a new XmlValue over the current element; how the field is read or
        /// written is decided inside XmlValue.
        /// </summary>
        public XmlValue this[string field]
        {
            get
            {
                return new XmlValue(_element, field);
            }
            set
            {
                var xv = new XmlValue(_element, field);
                // Only the inner Value is copied, so a null XmlValue is passed on as a null value.
                xv.Value = value == null ? null : value.Value;
            }
        }

        /// <summary>
        /// Creates a new child element and returns a record for it; on a record with no element the
        /// new element stays detached but is still returned.
        /// </summary>
        public XmlRecord Add(XName name)
        {
            var e2 = new XElement(name);
            if (_element != null)
            {
                _element.Add(e2);
            }
            return new XmlRecord(e2);
        }

        public XmlRecord Add(XmlRecord record)
        {
            // Deep copy, so the passed record keeps its element where it is and the returned
            // record points at the copy.
            var e2 = new XElement(record._element);
            if (_element != null)
            {
                _element.Add(e2);
            }
            return new XmlRecord(e2);
        }

        public void AddCData(string contents)
        {
            // The sequence "]]>" would end a CDATA section, so it is split as "]] >" before
            // wrapping; the stored text then differs from contents at that spot.
            _element.Add(new XCData(contents.Replace("]]>", "]] >")));
        }

        /// <summary>
        /// Adds a copy of rec right after this element and returns the copy; LINQ to XML throws if
        /// this element has no parent.
        /// </summary>
        public XmlRecord AddSibling(XmlRecord rec)
        {
            var newNode = new XElement(rec._element);
            _element.AddAfterSelf(newNode);
            return new XmlRecord(newNode);
        }

        public XmlRecord AddSibling(XName nodeName)
        {
            var newNode = new XElement(nodeName);
            _element.AddAfterSelf(newNode);
            return new XmlRecord(newNode);
        }

        /// <summary>
        /// Nearest ancestor with that name, or an empty record if there is none.
        /// </summary>
        public XmlRecord Ancestor(XName name)
        {
            var e = _element == null ? null : _element.Ancestors(name).FirstOrDefault();
            return new XmlRecord(e);
        }

        public List<string> Attributes
        {
            get
            {
                var list = new List<string>();
                foreach (var a in _element.Attributes())
                {
                    list.Add("@" + a.Name.ToString());
                }
                return list;
            }
        }

        /// <summary>
        /// Deep copy that is not attached to any tree.
        /// </summary>
        public XmlRecord Clone()
        {
            return new XmlRecord(new XElement(_element));
        }

        /// <summary>
        /// Detaches the element and empties this wrapper so Exists turns false; other records
        /// wrapping the same element still hold it.
        /// </summary>
        public void Delete()
        {
            if (_element != null && _element.Parent != null)
            {
                _element.Remove();
            }
            _element = null;
        }

        public XmlRecords Descendants(XName name)
        {
            return new XmlRecords(_element == null ? Enumerable.Empty<XElement>() : _element.Descendants(name));
        }

        public bool Exists
        {
            get { return _element != null; }
        }

        /// <summary>
        /// First CDATA child node, or null when there is none.
        /// </summary>
        public XCData GetCData()
        {
            return (XCData) _element.Nodes().Where(n => n is XCData).FirstOrDefault();
        }

        /// <summary>
        /// The InsertSibling overloads place the new element before this one, mirroring AddSibling.
        /// </summary>
        public XmlRecord InsertSibling(XmlRecord rec)
        {
            return InsertSibling(new XElement(rec._element));
        }

        public XmlRecord InsertSibling(XName nodeName)
        {
            return InsertSibling(new XElement(nodeName));
        }

        public static bool IsXPath(string path)
        {
            return !_validName.IsMatch(path);
        }

        public static XmlRecord Load(TextReader reader)
        {
            return new XmlRecord(XElement.Load(reader));
        }

        /// <summary>
        /// Removing first matters: adding an element that still has a parent would add a copy and
        /// leave the original in place.
        /// </summary>
        public void Move(XmlRecord newParent)
        {
            if (_element.Parent != null)
            {
                _element.Remove();
            }
            newParent._element.Add(_element);
        }

        /// <summary>
        /// Returns "" for an empty record; the setter needs an element.
        /// </summary>
        public string Name
        {
            get
            {
                return _element == null ? "" : _element.Name.ToString();
            }
            set
            {
                _element.Name = value;
            }
        }

        /// <summary>
        /// Skips text, comments and other non-element nodes, and returns an empty record when no
        /// later element sibling exists.
        /// </summary>
        public XmlRecord NextSibling
        {
            get
            {
                var node = _element.NextNode;
                while (node != null && !(node is XElement))
                {
                    node = node.NextNode;
                }
                return new XmlRecord((XElement)node);
            }
        }

        public XmlRecord Parent
        {
            get
            {
                return new XmlRecord(_element.Parent);
            }
        }

        public XmlRecord PreviousSibling
        {
            get
            {
                var node = _element.PreviousNode;
                while (node != null && !(node is XElement))
                {
                    node = node.PreviousNode;
                }
                return new XmlRecord((XElement)node);
            }
        }

        /// <summary>
        /// Makes an XPath string literal from text. XPath literals cannot escape quotes, so text
        /// holding both kinds is split into concat pieces: the text it's "x" becomes concat('it',
        /// "'", 's "x"').
        /// </summary>
        public static string Quote(string text)
        {
            if (text.IndexOf("'") > -1 && text.IndexOf("\"") > -1)
            {
                // build composite quotes
                return "concat('" + text.Replace("'", "', \"'\", '") + "')";
            }
            else if (text.IndexOf("\"") > -1)
            {
                // has double quotes, so use single quotes
                return "'" + text + "'";
            }
            else
            {
                // use double quotes
                return "\"" + text + "\"";
            }
        }

        /// <summary>
        /// First direct child with that name, or an empty record.
        /// </summary>
        public XmlRecord Record(XName name)
        {
            var e = _element == null ? null : _element.Elements(name).FirstOrDefault();
            return new XmlRecord(e);
        }

        public XmlRecords Records()
        {
            return new XmlRecords(_element == null ?
                Enumerable.Empty<XElement>() : _element.Elements());
        }

        public XmlRecords Records(XName name)
        {
            return new XmlRecords(_element == null ?
                Enumerable.Empty<XElement>() : _element.Elements(name));
        }

        public XmlRecord RecordWhere(XName name, string field, string value)
        {
            return RecordWhere(name, field, value, XmlFindOption.Null);
        }

        /// <summary>
        /// Matches the first child named name whose field equals value. On a miss the option
        /// decides: Null gives an empty record, Fail throws, and Create adds the child and sets
        /// field to value.
        /// </summary>
        public XmlRecord RecordWhere(XName name, string field, string value, 
            XmlFindOption option)
        {
            var rec = Records(name).Where(x => x[field] == value).FirstOrDefault();
            if (rec == null)
            {
                switch (option)
                {
                    case XmlFindOption.Null:
                        rec = new XmlRecord();
                        break;
                    case XmlFindOption.Fail:
                        throw new ApplicationException("XmlRecord.RecordWhere(" +
                            name + "[" + field + "='" + value + "']) failed");
                    case XmlFindOption.Create:
                        rec = Add(name);
                        rec[field] = value;
                        break;
                }
            }
            return rec;
        }

        /// <summary>
        /// If rec's element already sits in a tree it is copied so that tree is not changed; either
        /// way this wrapper then points at the element now in place.
        /// </summary>
        public void Replace(XmlRecord rec)
        {
            var elem = rec._element;
            if (elem.Parent != null)
            {
                elem = new XElement(elem);
            }
            _element.ReplaceWith(elem);
            _element = elem;
        }

        public void Replace(XName nodeName)
        {
            var newNode = new XElement(nodeName);
            _element.ReplaceWith(newNode);
            _element = newNode;
        }

        /// <summary>
        /// Splices the child nodes into the parent where this element was, unwrapping it; this
        /// record is emptied afterwards.
        /// </summary>
        public void ReplaceWithContents()
        {
            _element.ReplaceWith(_element.Nodes());
            _element = null;
        }

        /// <summary>
        /// Replaces the element with a text node holding text, then empties the record.
        /// </summary>
        public void ReplaceWithText(string text)
        {
            _element.ReplaceWith(text);
            _element = null;
        }

        public override string ToString()
        {
            return _element == null ? "" : _element.ToString();
        }

        public string ToString(SaveOptions options)
        {
            return _element == null ? "" : _element.ToString(options);
        }

        /// <summary>
        /// The getter returns all descendant text joined together; the setter replaces all content
        /// with a single text node.
        /// </summary>
        public string Value
        {
            get
            {
                return _element.Value;
            }
            set
            {
                _element.Value = value;
            }
        }

        /// <summary>
        /// Same lookup rule as XPathRecords, but only the first match is returned, or an empty
        /// record.
        /// </summary>
        public XmlRecord XPathRecord(string path)
        {
            var e = _element == null ? null : 
                IsXPath(path) ?
                    _element.XPathSelectElements(path).FirstOrDefault() :
                    _element.Elements(path).FirstOrDefault();
            return new XmlRecord(e);
        }

        /// <summary>
        /// On a miss the option decides: Null returns an empty record, Fail throws with the path in
        /// the message, and Create builds the missing elements with XPathCreate.
        /// </summary>
        public XmlRecord XPathRecord(string path, XmlFindOption option)
        {
            var rec = XPathRecords(path).FirstOrDefault();
            if (rec == null)
            {
                switch (option)
                {
                    case XmlFindOption.Null:
                        rec = new XmlRecord();
                        break;
                    case XmlFindOption.Fail:
                        throw new ApplicationException("XmlRecord.XPathRecord(" +
                            path + ") failed");
                    case XmlFindOption.Create:
                        rec = XPathCreate(path);
                        break;
                }
            }
            return rec;
        }

        public XmlRecords XPathRecords(string path)
        {
            return new XmlRecords(_element == null ? Enumerable.Empty<XElement>() : 
                IsXPath(path) ? 
                    _element.XPathSelectElements(path) :
                    _element.Elements(path));
        }

        public XmlRecord XPathRecordWhere(string path, string field, string value)
        {
            return XPathRecordWhere(path, field, value, XmlFindOption.Null);
        }

        public XmlRecord XPathRecordWhere(string path, string field, string value,
            XmlFindOption option)
        {
            path += "[" + field + "=" + Quote(value) + "]";
            return XPathRecord(path, option);
        }

        #endregion

        #region Private methods

        private XmlRecord InsertSibling(XElement newNode)
        {
            _element.AddBeforeSelf(newNode);
            return new XmlRecord(newNode);
        }

        private XmlRecord XPathCreate(string fullPath)
        {
            var rec = this;

            // protect ']' inside quoted strings

            // get quoted strings
            var matches = Regex.Matches(fullPath, @"['""][^']*['""]");
            foreach (Match match in matches)
            {
                var s = match.Groups[0].Value;
                if (s.IndexOf(']') > 0)
                {
                    // A ']' inside a quoted value would end the lazy "\[.*?\]" match early, so it
                    // is swapped for a placeholder here and restored for the lookup and when the
                    // field is written.
                    fullPath = fullPath.Replace(s, s.Replace("]", "&#005D;"));
                }
            }

            // Group 1 is the element name; group 2 is the bracketed predicate or empty.
            foreach (Match m in Regex.Matches(fullPath, @"(\w+)(\[.*?\]|)"))
            {
                var path = m.Groups[0].Value;
                var r2 = rec.XPathRecord(path.Replace("&#005D;", "]"));
                if (r2.Exists)
                {
                    rec = r2;
                    continue;
                }
                var nodeName = m.Groups[1].Value;
                rec = rec.Add(nodeName);
                // Each field='value' or field="value" pair, with the same quote at both ends,
                // becomes a field on the new element. Group 1 is the field name with any @, and
                // group 2 is the value, because .NET numbers unnamed groups before the named delim
                // group.
                foreach (Match m2 in Regex.Matches(m.Groups[2].Value, @"((?:@|)\w+)\s*=\s*(?<delim>""|')(.*?)\k<delim>"))
                {
                    var fieldName = m2.Groups[1].Value;
                    var fieldValue = m2.Groups[2].Value;
                    // Undoes the entity and placeholder escapes in the value before storing it.
                    rec[fieldName] = fieldValue.Replace("&apos;", "'").Replace("&quot;", "\"").Replace("&#005D;", "]");
                }
            }

            return rec;
        }

        #endregion
    }

    /// <summary>
    /// Wraps a possibly lazy element sequence; each enumeration re-reads the source and makes new
    /// XmlRecord wrappers, so tree changes show up on the next pass.
    /// </summary>
    internal class XmlRecords : IEnumerable<XmlRecord>
    {
        private IEnumerable<XElement> _elements;

        protected XmlRecords() { }

        public XmlRecords(IEnumerable<XElement> elements)
        {
            // A null sequence becomes empty, so every member can iterate without checks.
            _elements = elements == null ? Enumerable.Empty<XElement>() : elements;
        }

        public void Delete()
        {
            // The sequence is copied to a list first, so removing elements does not disturb the
            // lazy query being enumerated.
            foreach (var e in _elements.ToList())
            {
                if (e != null && e.Parent != null)
                {
                    e.Remove();
                }
            }
        }

        public IEnumerator<XmlRecord> GetEnumerator()
        {
            return enumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return enumerator();
        }

        /// <summary>
        /// Child elements of every element in the set, in order, as one flat set.
        /// </summary>
        public XmlRecords Records()
        {
            return new XmlRecords(_elements.Elements());
        }

        public XmlRecords Records(XName name)
        {
            return new XmlRecords(_elements.Elements(name));
        }

        private IEnumerator<XmlRecord> enumerator()
        {
            foreach (var element in _elements)
            {
                yield return new XmlRecord(element);
            }
        }
    }

    /// <summary>
    /// Root record tied to a file path and encoding; the element is loaded or created at
    /// construction and written back by Save.
    /// </summary>
    internal class XmlFile : XmlRecord
    {
        private string _file;
        private Encoding _encoding;

        public XmlFile(string file)
            : this(file, null)
        {
        }

        /// <summary>
        /// Uses code page 1252 when no encoding is given.
        /// </summary>
        public XmlFile(string file, string xml)
            : this(file, xml, Encoding.GetEncoding(1252))
        {
        }

        /// <summary>
        /// xml is used only when it is given and the file does not exist. Text starting with "&lt;"
        /// is parsed, and anything else becomes the root element name, so ("s.xml", "stations")
        /// with no file gives an empty stations root. Otherwise the file is read.
        /// </summary>
        public XmlFile(string file, string xml, Encoding encoding)
        {
            _file = file;
            _encoding = encoding;
            if (xml != null && !File.Exists(file))
            {
                _element = xml.StartsWith("<") ? XElement.Parse(xml) : new XElement(xml);
            }
            else
            {
                Load();
            }
        }

        /// <summary>
        /// Note the different parameter order: this overload never reads the file and always parses
        /// xml, and Clone relies on it.
        /// </summary>
        public XmlFile(string file, Encoding encoding, string xml)
        {
            _file = file;
            _encoding = encoding;
            _element = XElement.Parse(xml);
        }

        public string FileName
        {
            get { return _file; }
        }

        /// <summary>
        /// Overwrites the file with the root element wrapped in a document, written with the stored
        /// encoding.
        /// </summary>
        public void Save()
        {
            var doc = new XDocument(_element);
            using (var writer = new StreamWriter(_file, false, _encoding))
            {
                doc.Save(writer);
            }
        }

        /// <summary>
        /// Later Save calls write to this new path as well.
        /// </summary>
        public void Save(string file)
        {
            _file = file;
            Save();
        }

        private void Load()
        {
            using (var reader = new StreamReader(_file, _encoding))
            {
                _element = XDocument.Load(reader).Root;
            }
        }

        /// <summary>
        /// Copies by serialising the current tree and reparsing it, keeping the path and encoding;
        /// the copy is detached from this one.
        /// </summary>
        public XmlFile Clone()
        {
            return new XmlFile(_file, _encoding, ToString());
        }
    }
}
