/*
 * xUnit tests that each build a small PlantModel, run it through Parser.Load and GenXml, and check
 * one rule of the output. The rules are polygons from closed lines, angles from a reference
 * direction, centerlines from pairs of shapes, numbers that do not depend on culture, nozzle names
 * through nested equipment, and the SVG written by SVGConverter. Sheet gives every model the same
 * extent from 0 to 100 on both axes, and the expected y values depend on it.
 */
using System.Linq;
using System.Xml;
using pfsicon;
using Xunit;

namespace ISOParser.Tests
{
    /// <summary>
    /// The rules the jobs rest on, on small drawings
    /// </summary>
    public class RuleTests
    {
        static XmlDocument Sheet(string body)
        {
            XmlDocument doc = new XmlDocument();
            // Within this extent the centerline test expects a source y of 80 as 20 and a y of 10
            // as 90.
            doc.LoadXml("<PlantModel><Extent><Min X=\"0\" Y=\"0\"/><Max X=\"100\" Y=\"100\"/></Extent>" + body + "</PlantModel>");
            Parser parser = new Parser();
            parser.Load(doc);
            return parser.GenXml();
        }

        static string Line(int x1, int y1, int x2, int y2)
        {
            // Concatenating ints writes no decimal separator, so these coordinates read the same
            // in any culture.
            return "<Line><Coordinate X=\"" + x1 + "\" Y=\"" + y1 + "\"/><Coordinate X=\"" + x2 + "\" Y=\"" + y2 + "\"/></Line>";
        }

        static string Xaml(XmlDocument sheet, string id)
        {
            // The XAML is stored as the text of the Xaml element, so StartsWith and Contains test
            // the markup itself.
            return sheet.SelectSingleNode("//*[@ID='" + id + "']/Icon/Xaml").InnerText;
        }

        [Fact]
        public void EquipmentDrawnWithClosedLinesGetsPolygon()
        {
            // The sides are not in ring order, and 0,20 to 10,20 runs against the direction of the
            // ring.
            string rectangle = Line(0, 0, 10, 0) + Line(0, 0, 0, 20) + Line(0, 20, 10, 20) + Line(10, 0, 10, 20);
            // XMP_2 adds 0,10 to 0,20, which lies on 0,0 to 0,20. XMP_3 lacks the top side, so its
            // lines stay open.
            XmlDocument sheet = Sheet(
                "<Equipment ID=\"XMP_1\">" + rectangle + "</Equipment>"
                + "<Equipment ID=\"XMP_2\">" + Line(0, 0, 10, 0) + Line(10, 0, 10, 20) + Line(0, 20, 10, 20) + Line(0, 10, 0, 20) + Line(0, 0, 0, 20) + "</Equipment>"
                + "<Equipment ID=\"XMP_3\">" + Line(0, 0, 10, 0) + Line(0, 0, 0, 20) + Line(10, 0, 10, 20) + "</Equipment>"
                + "<ProcessInstrument ID=\"XMP_4\">" + rectangle + "</ProcessInstrument>");

            // lines out of order are joined on a second pass
            Assert.StartsWith("<Polygon Points=\"0,0 10,0 10,-20 0,-20 \"/>", Xaml(sheet, "XMP_1"));
            // a line lying on another is left out
            Assert.StartsWith("<Polygon Points=\"0,0 10,0 10,-20 0,-20 \"/>", Xaml(sheet, "XMP_2"));
            // open lines and other elements get none
            Assert.DoesNotContain("Polygon", Xaml(sheet, "XMP_3"));
            Assert.DoesNotContain("Polygon", Xaml(sheet, "XMP_4"));
        }

        [Fact]
        public void AngleFollowsReference()
        {
            string body = "";
            // Unit directions along +x, -x, +y and -y, one per instrument, named XMP_0 to XMP_3 by
            // index.
            string[] references = { "1,0", "-1,0", "0,1", "0,-1" };
            for (int i = 0; i < references.Length; i++)
            {
                string[] xy = references[i].Split(',');
                body += "<ProcessInstrument ID=\"XMP_" + i + "\"><Position><Location X=\"5\" Y=\"5\"/><Reference X=\"" + xy[0] + "\" Y=\"" + xy[1] + "\"/></Position></ProcessInstrument>";
            }
            XmlDocument sheet = Sheet(body);

            // The XPath keeps only instruments given an angle, so XMP_0, pointing along +x, is
            // expected to get none. The others map -x to 180, +y to -90 and -y to 90.
            Assert.Equal(new[] { "XMP_1:180", "XMP_2:-90", "XMP_3:90" },
                sheet.SelectNodes("//ProcessInstrument[Position/@angle]").Cast<XmlElement>().Select(e => e.GetAttribute("ID") + ":" + ((XmlElement)e.SelectSingleNode("Position")).GetAttribute("angle")).ToArray());
        }

        [Fact]
        public void CenterLineComponentKeepsLongAxisParallelShapes()
        {
            // Segment XMP_2 holds a horizontal pair at y 49 and 51, a vertical pair at x 39 and
            // 41, a shape only 1 long and a slanted one. In XMP_4 the pair at y 9 and 11 gives
            // 10,90 40,90, the shape from 50 to 80 has no partner, and XMP_7's single shape yields
            // empty Points.
            XmlDocument sheet = Sheet(
                "<PipingNetworkSystem ID=\"XMP_1\" TagName=\"P-1\"><PipingNetworkSegment ID=\"XMP_2\"><Component ID=\"XMP_3\" ComponentClass=\"CenterLine\">"
                + "<Shape><Coordinate X=\"10\" Y=\"49\"/><Coordinate X=\"40\" Y=\"49\"/></Shape>"
                + "<Shape><Coordinate X=\"10\" Y=\"51\"/><Coordinate X=\"40\" Y=\"51\"/></Shape>"
                + "<Shape><Coordinate X=\"40\" Y=\"49.5\"/><Coordinate X=\"40\" Y=\"50.5\"/></Shape>"
                + "<Shape><Coordinate X=\"40\" Y=\"49\"/><Coordinate X=\"45\" Y=\"60\"/></Shape>"
                + "<Shape><Coordinate X=\"39\" Y=\"50\"/><Coordinate X=\"39\" Y=\"80\"/></Shape>"
                + "<Shape><Coordinate X=\"41\" Y=\"50\"/><Coordinate X=\"41\" Y=\"80\"/></Shape>"
                + "</Component></PipingNetworkSegment>"
                + "<PipingNetworkSegment ID=\"XMP_4\"><Connection ToID=\"XMP_6\"/><Component ID=\"XMP_5\" ComponentClass=\"CenterLine\">"
                + "<Shape><Coordinate X=\"10\" Y=\"9\"/><Coordinate X=\"40\" Y=\"9\"/></Shape>"
                + "<Shape><Coordinate X=\"10\" Y=\"11\"/><Coordinate X=\"40\" Y=\"11\"/></Shape>"
                + "<Shape><Coordinate X=\"50\" Y=\"9\"/><Coordinate X=\"80\" Y=\"9\"/></Shape>"
                + "</Component><Component ID=\"XMP_7\" ComponentClass=\"CenterLine\">"
                + "<Shape><Coordinate X=\"50\" Y=\"9\"/><Coordinate X=\"80\" Y=\"9\"/></Shape>"
                + "</Component><PipingComponent ID=\"XMP_6\"><Position><Location X=\"90\" Y=\"10\"/></Position></PipingComponent>"
                + "</PipingNetworkSegment></PipingNetworkSystem>");

            // the short and the slanted shapes are dropped, and the point the pairs share is written once
            Assert.Equal("10,50 40,50 40,20 ", sheet.SelectSingleNode("//CenterLine/@Points").Value);
            // a shape left without a partner is dropped
            Assert.Equal(new[] { "10,90 40,90 ", "" },
                sheet.SelectNodes("//PipingSegment[@ID='XMP_4']/CenterLine/@Points").Cast<XmlNode>().Select(a => a.Value).ToArray());
        }

        [Fact]
        public void IconNumbersReadAlikeInAnyCultureAndEllipseArcsStayUnrotated()
        {
            string body = "<Equipment ID=\"XMP_1\"><Extent><Min X=\"-2.5\" Y=\"-2.5\"/><Max X=\"2.5\" Y=\"2.5\"/></Extent>"
                + "<Line><Coordinate X=\"0.5\" Y=\"0\"/><Coordinate X=\"1.5\" Y=\"0\"/></Line>"
                + "<PolyLine NumPoints=\"2\"><Coordinate X=\"0.5\" Y=\"1\"/><Coordinate X=\"1.5\" Y=\"1\"/></PolyLine>"
                + "<Circle Radius=\"1.5\"><Position><Location X=\"0.5\" Y=\"0.5\"/></Position></Circle>"
                + "<Ellipse PrimaryAxis=\"2.5\" SecondaryAxis=\"1.5\"><Position><Location X=\"0\" Y=\"0\"/><Reference X=\"1\" Y=\"0\"/></Position></Ellipse>"
                + "<TrimmedCurve StartAngle=\"0\" EndAngle=\"90.5\"><Ellipse PrimaryAxis=\"2\" SecondaryAxis=\"1\"><Position><Location X=\"0\" Y=\"0\"/><Reference X=\"1\" Y=\"0\"/></Position></Ellipse></TrimmedCurve>"
                + "</Equipment>";
            // The first run uses whatever culture the thread already has. The run under de-DE,
            // where the decimal separator is a comma, has to give identical markup.
            string invariant = Sheet(body).SelectSingleNode("//Icon").OuterXml;
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // de-DE writes 2.5 as 2,5, so any parse or format that depends on culture would change
            // the icon.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal(invariant, Sheet(body).SelectSingleNode("//Icon").OuterXml);
            }
            finally
            {
                // Restored in finally so that a failed assertion does not leave later tests on
                // this thread in de-DE.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            // Checked on the first run too, so the decimal point itself is tested and not only
            // sameness across cultures.
            Assert.Contains("MinX=\"-2.5\"", invariant);
            // the arc is drawn on the unrotated ellipse
            Assert.Contains(" A 2,1 0 0 0 ", invariant);
        }

        [Fact]
        public void NozzleOfNestedEquipmentIsConnected()
        {
            // A-1-N1 joins the inner equipment's tag and the nozzle's tag with a hyphen, as V-1-N1
            // names nozzle N1 of V-1 in plant.xml; the outer V-1 is not part of it.
            XmlDocument sheet = Sheet(
                "<Equipment ID=\"XMP_1\" TagName=\"V-1\"><Equipment ID=\"XMP_2\" TagName=\"A-1\"><Nozzle ID=\"XMP_3\" TagName=\"N1\"/></Equipment></Equipment>"
                + "<SignalLine ID=\"XMP_4\"><Connection FromID=\"A-1-N1\"/></SignalLine>");

            // The nozzle gets the signal line as its Outlet because the connection names the
            // nozzle in FromID.
            Assert.Equal("XMP_4", sheet.SelectSingleNode("//Nozzle[@ID='XMP_3']/Outlet/@name").Value);
        }

        [Fact]
        public void ConvElementsWritesSvgOfEachXamlElement()
        {
            XmlDocument doc = new XmlDocument();
            // The XML comment, the comment inside Path and the TextBlock check that nodes that are
            // not shapes are skipped.
            doc.LoadXml("<root><Line Stroke=\"Black\" X1=\"0\" Y1=\"1\" X2=\"2\" Y2=\"3\"/><!-- note --><Polyline Stroke=\"Black\" Points=\"0,0 1,1 \"/>"
                + "<Ellipse Canvas.Top=\"-5\" Canvas.Left=\"-3\" Width=\"6\" Height=\"10\" Stroke=\"Black\"></Ellipse>"
                + "<Ellipse Canvas.Top=\"0\" Canvas.Left=\"0\" Width=\"4\" Height=\"4\"><Ellipse.Fill><RadialGradientBrush/></Ellipse.Fill></Ellipse>"
                + "<Path Stroke=\"Black\" Data=\"M 0,0 A 5,5 90 0 0 5,5 \"><!-- c --></Path><TextBlock Text=\"x\"/>"
                + "<Polygon Points=\"0,0 10,0 10,20 0,20 \"/>"
                + "<Polygon Points=\"0,0 0,5 20,5 20,0 0,0\"><Polygon.Fill><LinearGradientBrush StartPoint=\"0.5,0\" EndPoint=\"0.5,1\"/></Polygon.Fill></Polygon>"
                + "<Polygon Points=\"0,0 30,0 15,5 \"><Polygon.Fill><LinearGradientBrush StartPoint=\"0,0.5\" EndPoint=\"1,0.5\"/></Polygon.Fill></Polygon>"
                + "<Polygon Points=\"0,0 30,0 15,5 \"><Polygon.Fill><LinearGradientBrush EndPoint=\"0,1\"/></Polygon.Fill></Polygon></root>");

            // The options string is passed empty. The result is a fragment with several top-level
            // elements, so it is wrapped in r before parsing.
            string svg = SVGConverter.ConvElements("", doc.DocumentElement);
            XmlDocument result = new XmlDocument();
            result.LoadXml("<r>" + svg + "</r>");

            // Defs ids follow first use: the filled Ellipse brings radial, the 10 by 20 rectangle
            // linearx and the 20 by 5 one lineary.
            Assert.Equal(new[] { "radial", "linearx", "lineary" },
                result.SelectNodes("/r/defs/*/@id").Cast<XmlNode>().Select(a => a.Value).ToArray());
            // The 6 by 10 ellipse at -3,-5 centres on 0,0, and the closed five-point polygon
            // becomes a rect. Though wider than tall, the first triangle gets linearx from its
            // brush. The second gets lineary from the default start 0,0 and EndPoint 0,1.
            Assert.EndsWith("</defs><line x1=\"0\" y1=\"1\" x2=\"2\" y2=\"3\" stroke=\"Black\" fill=\"none\"/>"
                + "<polyline points=\"0,0 1,1\" stroke=\"Black\" fill=\"none\"/>"
                + "<ellipse cx=\"0\" cy=\"0\" rx=\"3\" ry=\"5\" stroke=\"Black\" fill=\"none\"/>"
                + "<ellipse cx=\"2\" cy=\"2\" rx=\"2\" ry=\"2\" fill=\"url(#radial)\"/>"
                + "<path d=\"M 0,0 A 5,5 90 0 0 5,5\" stroke=\"Black\" fill=\"none\"/>"
                + "<rect x=\"0\" y=\"0\" width=\"10\" height=\"20\" fill=\"url(#linearx)\"/>"
                + "<rect x=\"0\" y=\"0\" width=\"20\" height=\"5\" fill=\"url(#lineary)\"/>"
                + "<polygon points=\"0,0 30,0 15,5\" fill=\"url(#linearx)\"/>"
                + "<polygon points=\"0,0 30,0 15,5\" fill=\"url(#lineary)\"/>", svg);
        }
    }
}
