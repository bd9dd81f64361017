/*
 * Checks XmlRecord's field indexer and its XPath creation on parsed fragments.
 */
using GalbeRio.Lib3;
using Xunit;

namespace RadioPlayer.Tests
{
	public class XmlRecordTests
	{
		[Fact]
		public void Fields_ReadWriteAndConvertAsStationsUsesThem()
		{
			var rec = XmlRecord.Parse("<station><order>7</order></station>");
			// A missing field reads as null as a string and as 0 as an int.
			Assert.Null((string) rec["name"]);
			Assert.Equal(0, (int) rec["url"]);
			Assert.Equal(7, (int) rec["order"]);

			rec["name"] = "A";
			rec["name"] = "B";
			rec["order"] = 8;
			// Setting an existing field replaces its value in place, and a new field is appended
			// after the existing ones.
			Assert.Equal("<station><order>8</order><name>B</name></station>", rec.ToString(System.Xml.Linq.SaveOptions.DisableFormatting));

			// Assigning null removes the element.
			rec["name"] = (string) null;
			Assert.Equal("<station><order>8</order></station>", rec.ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
		}

		[Fact]
		public void XPathCreate_FindsAnExistingStepWhoseValueHoldsABracket()
		{
			var rec = XmlRecord.Parse("<stations><station name=\"a]b\" /></stations>");
			// The bracket inside the quoted value must not end the predicate, so the existing
			// station is matched and only url is added.
			rec.XPathRecord("station[@name='a]b']/url", XmlFindOption.Create);
			Assert.Equal("<stations><station name=\"a]b\"><url /></station></stations>", rec.ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
		}
	}
}
