/*
 * Checks XmlParser on CSS text and on the key=value table format by comparing the whole resulting
 * XML. Comments in each format are dropped, while values holding // after a colon are kept.
 */
using System.Xml;
using Xunit;
using ZendaVel.Parse;

namespace AG06.Tests
{
	public class ZendaVelParseTests
	{
		/// <summary>
		/// A document with only an empty root element, named as given, for the CSS rules to be
		/// added under.
		/// </summary>
		static XmlDocument Root(string name)
		{
			XmlDocument xml = new XmlDocument();
			xml.AppendChild(xml.CreateElement(name));
			return xml;
		}

		[Fact]
		public void CssRulesBecomeElementsWithTheirDeclarations()
		{
			string css = "/* title */\n"
				+ "logo{\n\tposition:Absolute; // line comment\n\tcolor:#ff0000;\n\tsrc:http://localhost/a.png;\n}\n"
				+ "# sharp comment\n"
				+ "menu{top:1px;/*a*//*b*/left:2px;}\n"
				+ "foot{width:50%;}";

			// Each rule becomes an element under the root, with one child element for each
			// declaration.
			XmlDocument xml = XmlParser.XmlFromCSS(Root("css"), css);

			Assert.Equal("<css><logo><position>Absolute</position><color>#ff0000</color><src>http://localhost/a.png</src></logo>"
				+ "<menu><top>1px</top><left>2px</left></menu><foot><width>50%</width></foot></css>", xml.OuterXml);
		}

		[Fact]
		public void AshTableLinesBecomeElementsOfTheirBlock()
		{
			string table = "<table>\n"
				+ "<!-- skills -->\n"
				+ "<ice>\nkey=ice\ncolor=#00ffff # trailing comment\nurl=http://localhost/ice\n// a whole line\nname=Ice\n</ice>\n"
				+ "<group>\n<fire>\n/* c */// d\n/*a*//*b*/key=fire\n</fire>\n</group>\n"
				+ "</table>";

			// Starts from an empty document, and the table's own outer tag becomes the root.
			XmlDocument xml = XmlParser.XmlFromASHTable1(new XmlDocument(), table);

			// Comment-only lines vanish, trailing # comments are cut, and nested blocks stay
			// nested.
			Assert.Equal("<table><ice><key>ice</key><color>#00ffff</color><url>http://localhost/ice</url><name>Ice</name></ice>"
				+ "<group><fire><key>fire</key></fire></group></table>", xml.OuterXml);
		}
	}
}
