/*
 * Helpers that flatten named child records across a record sequence, delete each record, and
 * append an XmlValue's text to a StringBuilder.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace GalbeRio.Lib3
{
	internal static class XmlExtensions
	{
		public static IEnumerable<XmlRecord> Records(this IEnumerable<XmlRecord> records, XName name)
		{
			foreach (var parent in records)
				foreach (var child in parent.Records(name))
					yield return child;
		}

		public static void Delete(this IEnumerable<XmlRecord> records)
		{
			// Copies to a list first so that deleting records does not disturb an enumeration
			// still walking the tree.
			foreach (var record in records.ToList())
				record.Delete();
		}

		public static StringBuilder Append(this StringBuilder self, XmlValue value)
		{
			self.Append(value.Value);
			return self;
		}
	}
}
