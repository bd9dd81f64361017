/*
 * Wraps one XML field as text that converts to and from common value types. A bound instance holds
 * an element and a field name, where a leading @ means an attribute and anything else means a
 * child element. It reads the XML on each get of Value and writes back on each set. A detached
 * instance, made from a plain value, only holds its formatted text. Equality and hashing depend on
 * Value alone.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using System.Xml.XPath;

namespace GalbeRio.Lib3
{
	internal struct XmlValue
	{
		private XElement _element;
		private string _field;
		private string _value;

		public XmlValue(XElement element, String field)
		{
			_element = element;

			// A field like "a/b/@c" splits at the last slash: "a/b" runs as XPath from the
			// element, and its first match becomes the target, leaving "@c" as the field. If
			// nothing matches, the target is null and the value acts detached.
			if (field != null && field.Contains("/"))
			{
				var lastIndexOfSlash = field.LastIndexOf('/');

				var path = field.Substring(0, lastIndexOfSlash);
				field = field.Substring(lastIndexOfSlash + 1);
				
				_element = _element.XPathSelectElements(path).FirstOrDefault();
			}

			_field = field;
			_value = null;
		}

		public XmlValue(String field, String val)
		{
			_element = null;
			_field = field;
			_value = val;
		}

		public XmlValue(String field, Int32 val)
		{
			_element = null;
			_field = field;
			_value = val.ToString();
		}

		public XmlValue(String field, Decimal val)
		{
			_element = null;
			_field = field;
			// Always keeps two decimals, so 3.456M is stored as "3.46" and 5M as "5.00".
			_value = val.ToString("0.00");
		}

		public XmlValue(String field, Double val)
		{
			_element = null;
			_field = field;
			_value = val.ToString();
		}

		public XmlValue(String field, DateTime val)
		{
			_element = null;
			_field = field;
			// Values at midnight keep only the date part; any other time adds hours, minutes and
			// seconds in 24-hour form.
			_value = val.TimeOfDay == TimeSpan.Zero ? val.ToString("yyyy-MM-dd") : val.ToString("yyyy-MM-dd HH:mm:ss");
		}

		public XmlValue(String field, Boolean val)
		{
			_element = null;
			_field = field;
			_value = val ? "True" : "False";
		}

		public static implicit operator String(XmlValue val)
		{
			return val.Value;
		}

		public static implicit operator Int32(XmlValue val)
		{
			var value = val.Value;
			// A missing node reads as XmlRecord.NullValue and becomes 0; other text is parsed with
			// current-culture rules and throws if it is not a number.
			return value == XmlRecord.NullValue ? 0 : Int32.Parse(value);
		}

		public static implicit operator Decimal(XmlValue val)
		{
			var value = val.Value;
			return value == XmlRecord.NullValue ? 0.00M : Decimal.Parse(value);
		}

		public static implicit operator Double(XmlValue val)
		{
			var value = val.Value;
			return value == XmlRecord.NullValue ? 0 : Double.Parse(value);
		}

		public static implicit operator DateTime(XmlValue val)
		{
			var value = val.Value;
			return value == XmlRecord.NullValue ? DateTime.MinValue : Convert.ToDateTime(value);
		}

		public static implicit operator Boolean(XmlValue val)
		{
			var value = val.Value;
			// Only the exact text "True" reads as true, so "true" or "1" give false.
			return value == XmlRecord.NullValue ? false : value == "True";
		}

		public static implicit operator XmlValue(String val)
		{
			// The cast selects the String constructor, since a bare null would match several
			// overloads.
			return new XmlValue((String)null, val);
		}

		public static implicit operator XmlValue(Int32 val)
		{
			return new XmlValue(null, val);
		}

		public static implicit operator XmlValue(Decimal val)
		{
			return new XmlValue(null, val);
		}

		public static implicit operator XmlValue(Double val)
		{
			return new XmlValue(null, val);
		}

		public static implicit operator XmlValue(DateTime val)
		{
			return new XmlValue(null, val);
		}

		public static implicit operator XmlValue(Boolean val)
		{
			return new XmlValue(null, val);
		}

		public override bool Equals(object obj)
		{
			var value = obj as XmlValue?;
			// A non-XmlValue argument is compared as a string, so an XmlValue equals a plain
			// string with the same text. Any other object gives false unless Value is null.
			return value == null ? Value == obj as string : Value == ((XmlValue)value).Value;
		}

		public bool Equals(XmlValue val)
		{
			return Value == val.Value;
		}

		public static bool operator ==(XmlValue x, XmlValue y)
		{
			return x.Equals(y);
		}

		public static bool operator !=(XmlValue x, XmlValue y)
		{
			return !x.Equals(y);
		}

		public override int GetHashCode()
		{
			return Value == null ? 0 : Value.GetHashCode();
		}

		public bool Exists
		{
			get
			{
				return Value != null;
			}
		}

		public String FieldName
		{
			get
			{
				return _field;
			}
		}

		public String FieldValue
		{
			get
			{
				return Value;
			}
		}

		public String Value
		{
			get
			{
				// Bound values re-read the XML on every get and cache the text in _value; detached
				// ones return what was stored.
				if (_element != null)
				{
					if (_field.StartsWith("@"))
					{
						var attribute = _element.Attribute(_field.Substring(1));
						_value = attribute == null ? XmlRecord.NullValue : attribute.Value;
					}
					else
					{
						var element = _element.Element(_field);
						_value = element == null ? XmlRecord.NullValue : element.Value;
					}
				}

				return _value;
			}

			set
			{
				_value = value;

				// Writes reach the XML only when bound. A null removes the attribute or element;
				// otherwise the node is updated, or created if absent.
				if (_element != null && _field != null)
				{
					if (_field.StartsWith("@"))
					{
						var fieldName = _field.Substring(1);
						var attribute = _element.Attribute(fieldName);

						if (_value == null)
						{
							if (attribute != null)
								attribute.Remove();
						}
						else if (attribute != null)
							attribute.Value = _value;
						else
							_element.Add(new XAttribute(fieldName, _value));
					}
					else
					{
						var element = _element.Element(_field);

						if (_value == null)
						{
							if (element != null)
								element.Remove();
						}
						else if (element != null)
							element.Value = _value;
						else
							_element.Add(new XElement(_field, _value));
					}
				}
			}
		}

		public override String ToString()
		{
			return Value;
		}
	}
}
