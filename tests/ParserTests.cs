/*
 * xUnit tests that load plant.xml into a Parser and check the outputs the tests read from it: the
 * node tree from Load, the connections and flowsheet from GenXml, the text and XAML from Report,
 * the XAML page from GenXamlFile and the icon library from GenIcon. Most tests start from Loaded,
 * which sets the viewer size before loading. Report is always handed a node taken from a GenXml
 * sheet, and GenIcon is called only after GenXml.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace ISOParser.Tests
{
    /// <summary>
    /// One test a job of the parser, on plant.xml
    /// </summary>
    public class ParserTests
    {
        /// <summary>
        /// plant.xml is read from the directory the tests run from, so it has to be deployed
        /// alongside them.
        /// </summary>
        static readonly string PlantPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plant.xml");

        static Parser Loaded()
        {
            // The viewer size is set before Load, and the page and icon expectations below belong
            // to this 200 by 100 setup.
            Parser parser = new Parser { ViewerWidth = 200, ViewerHeight = 100 };
            parser.Load(PlantPath);
            return parser;
        }

        static string Value(XmlNode root, string xpath)
        {
            XmlNode node = root.SelectSingleNode(xpath);
            // Returns null rather than throwing when the XPath matches nothing, so Assert.Equal
            // shows a missing node as a null value.
            return node == null ? null : node.Value;
        }

        static string[] Names(XmlNode node)
        {
            // Only direct Node children are read, in document order, so the assertions check both
            // nesting and order.
            return node.SelectNodes("Node/@Name").Cast<XmlNode>().Select(n => n.Value).ToArray();
        }

        static string Report(Parser parser, XmlDocument sheet, string id, out string code)
        {
            // Finds the element by ID anywhere in the sheet and passes its element name along with
            // the node and the ID.
            XmlNode node = sheet.SelectSingleNode("//*[@ID='" + id + "']");
            return parser.Report(node, id, node.Name, out code);
        }

        [Fact]
        public void LoadReturnsTreeNestedAsTheInput()
        {
            // Load with a path returns a tree document under a root element, separate from the
            // flowsheet that GenXml builds.
            XmlDocument tree = new Parser().Load(PlantPath);

            Assert.Equal(new[] { "Drawing(D1)", "XMP_10 (V-1)", "XMP_14 (T-2)", "XMP_20 (P-1)", "XMP_40 (FI-1)", "XMP_50 (SignalLine)", "XMP_60 (L-1)" },
                Names(tree.DocumentElement));
            // Node[1] is the first top-level child, the drawing, and its frame and title are
            // expected nested under it.
            Assert.Equal(new[] { "XMP_3 (Frame)", "XMP_4 (Title)" }, Names(tree.SelectSingleNode("/root/Node[1]")));
            Assert.Equal(new[] { "XMP_11 (N1)", "XMP_13 (Agitator)" }, Names(tree.SelectSingleNode("//Node[@ID='XMP_10']")));
            Assert.Equal(new[] { "XMP_21 (PipingNetworkSegment)", "XMP_31 (SpecBreak)", "XMP_25 (PipingNetworkSegment)" },
                Names(tree.SelectSingleNode("//Node[@ID='XMP_20']")));
            Assert.Equal(new[] { "XMP_22 (HV-1)" }, Names(tree.SelectSingleNode("//Node[@ID='XMP_21']")));
            Assert.Equal(new[] { "XMP_61 (SignalLine)" }, Names(tree.SelectSingleNode("//Node[@ID='XMP_60']")));
            // Besides its name, a tree node carries a class attribute, which here is
            // PropertyBreak.
            Assert.Equal("PropertyBreak", Value(tree, "//Node[@ID='XMP_31']/@class"));
        }

        [Fact]
        public void LoadDocumentResolvesConnectionsEachWay()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(PlantPath);
            // The XmlDocument overload of Load is used here, so resolving connections is checked
            // without going through a file path.
            Parser parser = new Parser();
            parser.Load(doc);
            // Every name asserted below is an XMP_ ID, although the input refers to the other end
            // by tag, ID or persistent ID, as the comments note.
            XmlDocument sheet = parser.GenXml();

            // "EQUIPMENT-NOZZLE" tag
            Assert.Equal("XMP_21", Value(sheet, "//Nozzle[@ID='XMP_11']/Outlet/@name"));
            // XMP_ ID of a property break and of a piping component
            Assert.Equal("XMP_21", Value(sheet, "//PropertyBreak/Inlet/@name"));
            Assert.Equal("XMP_25", Value(sheet, "//PropertyBreak/Outlet/@name"));
            Assert.Equal("XMP_50", Value(sheet, "//PipingComponent[@ID='XMP_22']/Inlet/@name"));
            // persistent ID
            Assert.Equal("XMP_25", Value(sheet, "//Nozzle[@ID='XMP_15']/Inlet/@name"));
            // tag name of an instrument
            Assert.Equal("XMP_50", Value(sheet, "//ProcessInstrument/Outlet/@name"));
        }

        [Fact]
        public void ReportDescribesElementAndItsIcon()
        {
            Parser parser = Loaded();
            XmlDocument sheet = parser.GenXml();
            // Each Report call overwrites code, so every Contains check reads the XAML of the
            // report called just before it.
            string code;

            // The piping system's report ends after its id line and has no position; every line
            // ends in CRLF.
            Assert.Equal("type : PipingNetworkSystem\r\nclass : PipingNetworkSystem\r\nid : \r\n", Report(parser, sheet, "XMP_20", out code));
            // A segment report ends with its two ends and one bracketed point list per centerline.
            // The y of 310 here is expected as 190 on the generated page.
            Assert.EndsWith("from : V-1-N1 to : XMP_31\r\n(190,310 100,310 )\r\n(210,310 270,310 )\r\n", Report(parser, sheet, "XMP_21", out code));
            // V-1 is reported at y 300, while the flowsheet test expects it at y 200 on a sheet
            // whose maxy is 500.
            Assert.Equal("type : Equipment\r\nclass : Vessel\r\nid : \r\nposition : 100 300\r\n", Report(parser, sheet, "XMP_10", out code));
            // The icon XAML places the vessel with a TranslateTransform of 100,50, which differs
            // from both the reported position and the page's 100,200.
            Assert.Contains("<TranslateTransform X=\"100\" Y=\"50\"/>", code);
            // These corners, multiplied by 2.5, are the -12.5 and 25 values that the GenIcon test
            // expects.
            Assert.Contains("<Polygon Points=\"-5,10 5,10 5,-10 -5,-10 \"/>", code);
            Assert.EndsWith("class : GateValve\r\nid : \r\nposition : 200 310\r\n", Report(parser, sheet, "XMP_22", out code));
            Assert.Contains("X1=\"-4\" Y1=\"2\" X2=\"4\" Y2=\"-2\"", code);
            Assert.EndsWith("from : FI-1 to : XMP_22\r\n(200,345 200,312 )\r\n", Report(parser, sheet, "XMP_50", out code));
        }

        [Fact]
        public void ReportOfTopLevelInstrumentIsTheLoadedOne()
        {
            Parser parser = Loaded();
            string code;

            // A top-level instrument's report ends at its position line, and its XAML draws the
            // instrument with an Ellipse.
            Assert.Equal("type : ProcessInstrument\r\nclass : FlowIndicator\r\nid : \r\nposition : 200 350\r\n", Report(parser, parser.GenXml(), "XMP_40", out code));
            Assert.Contains("<Ellipse", code);
        }

        [Fact]
        public void GenXamlFileWritesPageWithCanvasForEachDrawnElement()
        {
            Parser parser = Loaded();
            MemoryStream stream = new MemoryStream();
            // Disposing the writer flushes it before the bytes are read; MemoryStream.ToArray
            // still works after the stream is closed.
            using (StreamWriter sw = new StreamWriter(stream))
            {
                parser.GenXamlFile(sw);
            }
            XmlDocument page = new XmlDocument();
            page.LoadXml(System.Text.Encoding.UTF8.GetString(stream.ToArray()));
            XmlNamespaceManager ns = new XmlNamespaceManager(page.NameTable);
            // The page's default namespace is the WPF presentation one, and XPath can only match
            // it through a prefix, hence w.
            ns.AddNamespace("w", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");

            Assert.Equal("Page", page.DocumentElement.LocalName);
            // the icons of V-1, FI-1 and the valve, and the centerlines of the two segments and of the signal line
            Assert.Equal(new[] { "100,200", "200,150", "200,190" },
                page.SelectNodes("//w:TranslateTransform", ns).Cast<XmlElement>().Select(t => t.GetAttribute("X") + "," + t.GetAttribute("Y")).ToArray());
            // There are four polylines for three lines because the first segment gives two, one
            // ending at x 190 and one starting at x 210, on either side of the valve at 200.
            Assert.Equal(new[] { "190,190 100,190 ", "210,190 270,190 ", "290,190 400,190 ", "200,155 200,188 " },
                page.SelectNodes("//w:Polyline", ns).Cast<XmlElement>().Select(p => p.GetAttribute("Points")).ToArray());
            // The total canvas count is set at eight, so an element drawn more or fewer times
            // fails here.
            Assert.Equal(8, page.SelectNodes("//w:Canvas", ns).Count);
        }

        [Fact]
        public void GenXmlWritesFlowsheet()
        {
            // GenXml(true) is the form whose sheet this test reads a ShapeCatalog from.
            XmlDocument sheet = Loaded().GenXml(true);
            XmlNode vessel = sheet.SelectSingleNode("/Flowsheet/ShapeCatalog/Equipment[@ComponentName='VESSEL']/Icon");

            Assert.Equal("pid", Value(sheet, "/Flowsheet/@version"));
            Assert.Equal("500", Value(sheet, "/Flowsheet/Dimension/@maxy"));
            Assert.Equal("Test", Value(sheet, "/Flowsheet/GenericAttributes/GenericAttribute/@Value"));
            // a catalogue equipment drawn with lines, taller than wide, is a column
            Assert.Equal("-5,-10,10,20", string.Join(",", vessel.SelectNodes("Column/@*").Cast<XmlNode>().Select(a => a.Value)));
            // The same column as SVG: a rect with the linearx fill that SVGConverter gives to a
            // box taller than wide.
            Assert.Contains("<rect x=\"-5\" y=\"-10\" width=\"10\" height=\"20\" fill=\"url(#linearx)\"/>", vessel.SelectSingleNode("Svg").InnerText);
            Assert.Equal("VESSEL", Value(sheet, "//Equipment[@ID='XMP_10']/IconRef/@name"));
            Assert.Equal("VALVE", Value(sheet, "//PipingComponent[@ID='XMP_22']/IconRef/@name"));
            Assert.Equal("200", Value(sheet, "//Equipment[@ID='XMP_10']/Position/@y"));
            // drawn away from the valve that follows it, so reversed
            XmlNode line = sheet.SelectSingleNode("//PipingSegment[@ID='XMP_21']/CenterLine[1]");
            // The points run from 100 to 190 here, while the page draws 190 to 100.
            Assert.Equal("100,190 190,190 ", Value(line, "@Points"));
            Assert.Equal("150,185,30,5", string.Join(",", line.SelectNodes("LabelAt/@*").Cast<XmlNode>().Select(a => a.Value)));
            // made from the shape pairs of a component
            Assert.Equal("210,190 270,190 ", Value(sheet, "//PipingSegment[@ID='XMP_21']/CenterLine[2]/@Points"));
            // the label of negative width is dropped
            Assert.Equal(new[] { "V-1" }, sheet.SelectNodes("//Equipment[@ID='XMP_10']/Label/@text").Cast<XmlNode>().Select(a => a.Value).ToArray());
            Assert.Equal("50 mm", Value(sheet, "//PipingSegment[@ID='XMP_21']/NominalDiameter/@diameter"));
            // The loop includes the instrument through an Association whose Type text is matched
            // exactly.
            Assert.Equal("XMP_40", Value(sheet, "//InstrumentLoop/Association[@Type='is a collection including']/@ItemID"));
        }

        [Fact]
        public void GenIconWritesCatalogueAtScaleAfterGenXml()
        {
            Parser parser = Loaded();
            // GenXml is called first and its result is ignored; the library is then read from
            // GenIcon alone.
            parser.GenXml();
            XmlDocument library = parser.GenIcon();
            XmlNode vessel = library.SelectSingleNode("/IconLib/Icon[@name='VESSEL']");

            // One icon per catalogue entry, with VESSEL before VALVE.
            Assert.Equal(new[] { "VESSEL", "VALVE" }, library.SelectNodes("/IconLib/Icon/@name").Cast<XmlNode>().Select(a => a.Value).ToArray());
            // The vessel that Report shows from -5 to 5 in x is written at 2.5 times that size: -5
            // becomes -12.5 and 10 becomes 25.
            Assert.Equal("-12.5", Value(vessel, "Range/@MinX"));
            Assert.StartsWith("<Polygon Points=\"-12.5,25 12.5,25 12.5,-25 -12.5,-25 \"/>", vessel.SelectSingleNode("Xaml").InnerText);
            Assert.Contains("<rect x=\"-12.5\" y=\"-25\" width=\"25\" height=\"50\" fill=\"url(#linearx)\"/>", vessel.SelectSingleNode("Svg").InnerText);
        }
    }
}
