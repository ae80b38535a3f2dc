/*
 * Turns an XML shape description into XAML drawing markup and keeps it for output in several
 * forms. GenXaml walks the root's direct children. An Icon child supplies a stored range and
 * ready-made markup, and Extent sets the bounds. Line, PolyLine, TrimmedCurve, Circle and Ellipse
 * each append an element built from coordinates shifted by the base origin, multiplied by the
 * scale and with Y negated. For an Equipment root, the collected straight lines are also joined,
 * where they close a loop, into a polygon placed before the rest. ExtractShape must run first,
 * since it stores the root that Regenerate rebuilds from at a new scale; the markup is then
 * emitted as a stand-alone UserControl, as a transformed Canvas written to a stream, or as Range,
 * Xaml and cached Svg elements.
 */
using pfsicon;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace ISOParser
{
    /// <summary>
    /// Icon definition
    /// </summary>
    public class Icon : BaseElement
    {
        /// <summary>
        /// _bx : Base origin X
        /// _by : Base origin Y
        /// </summary>
        private double _bx;
        /// <summary>
        /// ConvCoordX and ConvCoordY subtract these before scaling. A zero _bx makes the stream
        /// overload of GenXaml place the icon at the caller's point instead, and _bx and _by both
        /// zero make GenXml write the range without conversion.
        /// </summary>
        private double _by;
        /// <summary>
        /// _MinX : Min X within the bounding box
        /// _MinY : Min Y within the bounding box
        /// _MaxX : Max X within the bounding box
        /// _MaxY : Max Y within the bounding box
        /// </summary>

        private double _MinX;
        /// <summary>
        /// Taken as written from an Icon Range element, or from an Extent element and then
        /// multiplied by _scale; neither source is shifted by the base origin.
        /// </summary>
        private double _MinY;
        private double _MaxX;
        private double _MaxY;
        /// <summary>
        /// xaml code
        /// </summary>

        private string _xamlcode;
        /// <summary>
        /// SVG form of _xamlcode, built by GenXml on first need and reused while non-null;
        /// Regenerate sets it back to null so the next GenXml converts the new markup.
        /// </summary>
        private string _svgcode;
        /// <summary>
        /// Stroke color
        /// </summary>
        private string _color;
        private string _linethickness;
        /// <summary>
        /// Root handed to ExtractShape, kept so Regenerate can rebuild from it.
        /// </summary>
        private XmlNode _rootnode;
        /// <summary>
        /// If true, it means no fill.
        /// </summary>
        private bool _nofill = true;
        /// <summary>
        /// Filled by LineGen in document order, cleared at the start of each GenXaml pass, and
        /// consumed by ConvLinesToPolygon, which marks entries through their _converted flags.
        /// </summary>
        private List<Line> _lines; // lines : primarily for screening for tanks and vessels
        /// <summary>
        /// Segment normalised on construction: within 0.01 of vertical it becomes mode v with _y1
        /// &lt;= _y2, within 0.01 of horizontal mode h with _x1 &lt;= _x2, otherwise mode blank
        /// with its ends as given. Example: Line(5, 10, 5.005, 2) gives mode v, _y1 = 2, _y2 = 10,
        /// while _x1 and _x2 stay 5 and 5.005.
        /// </summary>
        private class Line
        {
            internal double _x1, _y1, _x2, _y2;
            /// <summary>
            /// ConvLinesToPolygon also rewrites this to hm or vm when the segment lies inside
            /// another collinear one.
            /// </summary>
            internal string _mode; // chosen from h:horizontal, v:vertical, space:other
            internal bool _converted;  // if true, already consumed to make polygon
            public Line(double x1, double y1, double x2, double y2)
            {
                _x1 = x1;
                _y1 = y1;
                _x2 = x2;
                _y2 = y2;
                _converted = false;
                // Tested before the horizontal case, so a segment shorter than 0.01 in both
                // directions counts as vertical.
                if (Math.Abs(x1 - x2) < 0.01)
                {
                    _mode = "v";
                    if (y1 > y2)
                    {
                        _y1 = y2;
                        _y2 = y1;
                    }
                }
                else if (Math.Abs(y1 - y2) < 0.01)
                {
                    _mode = "h";
                    if (x1 > x2)
                    {
                        _x1 = x2;
                        _x2 = x1;
                    }
                }
                else
                {
                    _mode = " ";
                }
            }
        };
        /// <summary>
        /// Polygon vertex collected while chaining segments.
        /// </summary>
        private struct Point
        {
            internal double x;
            internal double y;
        }
        /// <summary>
        /// Multiplies every converted coordinate, radius and Extent bound; changed only through
        /// Regenerate.
        /// </summary>
        private double _scale = 1.0;

        /// <summary>
        /// The base origin is fixed here; the line list is created once and reused by every GenXaml
        /// pass.
        /// </summary>
        public Icon(double bx, double by, Parser parser) : base(parser)
        {
            _bx = bx;
            _by = by;
            _lines = new List<Line>();
        }

        /// <summary>
        /// Builds the markup from root and remembers root; returns true when any markup resulted,
        /// so a root with only an Extent child, or only an Icon child without Xaml, gives false.
        /// </summary>
        public bool ExtractShape(XmlNode root, string componentclass)
        {
            _rootnode = root;
            GenXaml(root);
            return _xamlcode != "";
        }

        /// <summary>
        /// Reports the bounds as last read, in the order min X, max X, min Y, max Y.
        /// </summary>
        public void GetDimension(out double minx, out double maxx, out double miny, out double maxy)
        {
            minx = _MinX;
            maxx = _MaxX;
            miny = _MinY;
            maxy = _MaxY;
        }

        /// <summary>
        /// Rebuilds the markup from the stored root at the new scale and drops the cached SVG;
        /// since it reads _rootnode, ExtractShape must have run first.
        /// </summary>
        public void Regenerate(double scale)
        {
            _scale = scale;
            _svgcode = null;
            GenXaml(_rootnode);
        }

        /// <summary>
        /// Only direct children of root are read, in document order; each generator returns a
        /// fragment that is appended, so later shapes are drawn over earlier ones on the Canvas.
        /// </summary>
        private void GenXaml(XmlNode root)
        {
            _lines.Clear();
            string xamlcode = "";
            foreach (XmlNode oNode in root.ChildNodes)
            {
                // Reset for every child so each element starts from black and thickness 1.
                _color = "black";
                _linethickness = "1";
                switch (oNode.Name)
                {
                    case "Icon":
                        // The Range element and its four attributes must exist or the lookups
                        // throw; values parse with the invariant culture, so 12.5 reads the same
                        // under any locale, and they are stored without scaling.
                        XmlNode RangeNode = oNode.SelectSingleNode("Range");
                        _MinX = double.Parse(RangeNode.Attributes["MinX"].Value, CultureInfo.InvariantCulture.NumberFormat);
                        _MinY = double.Parse(RangeNode.Attributes["MinY"].Value, CultureInfo.InvariantCulture.NumberFormat);
                        _MaxX = double.Parse(RangeNode.Attributes["MaxX"].Value, CultureInfo.InvariantCulture.NumberFormat);
                        _MaxY = double.Parse(RangeNode.Attributes["MaxY"].Value, CultureInfo.InvariantCulture.NumberFormat);
                        XmlNode XamlNode = oNode.SelectSingleNode("Xaml");
                        // Assignment, not appending: ready-made Xaml replaces anything earlier
                        // children produced, and later shape children append to it.
                        if (null != XamlNode)
                            xamlcode = XamlNode.InnerText;
                        break;
                    case "Extent":
                        // Extent bounds end up scaled by _scale, unlike those read from a Range.
                        GetExtent(oNode);
                        break;
                    case "Line":
                        xamlcode += LineGen(oNode);
                        break;
                    case "PolyLine":
                        xamlcode += PolyLineGen(oNode);
                        break;
                    case "TrimmedCurve":
                        xamlcode += CurveGen(oNode);
                        break;
                    case "Circle":
                        xamlcode += CircleGen(oNode);
                        break;
                    case "Ellipse":
                        xamlcode += EllipseGen(oNode);
                        break;
                    // Text children produce nothing, and any element name not listed is ignored as
                    // well.
                    case "Text":
                        break;
                }
            }
            // Polygon recovery runs only for an Equipment root with at least three Line children,
            // since fewer segments cannot close a shape.
            if (root.Name == "Equipment" && _lines.Count > 2)
            {
                // A non-empty result goes first so the polygon is drawn beneath the outline
                // elements.
                string polygon = ConvLinesToPolygon();
                if (!string.IsNullOrEmpty(polygon))
                    xamlcode = polygon + xamlcode;
            }
            _xamlcode = xamlcode;
        }

        /// <summary>
        /// Tries to join the collected segments into one closed outline. The first pass drops
        /// segments covered by another, the second chains the rest end to end, and the result is a
        /// Polygon element when the chain returns to its start within 0.01, otherwise an empty
        /// string.
        /// </summary>
        private string ConvLinesToPolygon()
        {
            string polygon = "";
            int count = _lines.Count;
            // First pass: each horizontal or vertical segment A is compared with later unconsumed
            // segments B of the same mode lying on the same line within 0.01.
            for (int index = 0; index < count; index++)
            {
                Line lineA = _lines[index];
                if (lineA._mode == " ") continue;
                for (int next = index + 1; next < count; next++)
                {
                    Line lineB = _lines[next];
                    if (lineB._converted || lineA._mode != lineB._mode) continue;
                    if (lineA._mode == "h" && Math.Abs(lineA._y1 - lineB._y1) < 0.01)
                    {
                        // If A lies within B, A is marked consumed and the scan moves to the next
                        // A; if B lies within A, B is marked and the scan goes on. Example: A from
                        // (0,5) to (10,5) and B from (2,5) to (4,5) marks B as hm. Two identical
                        // segments satisfy the first test, so the earlier one is dropped.
                        if (lineA._x1 >= lineB._x1 && lineA._x2 <= lineB._x2)
                        {
                            lineA._mode = "hm";
                            lineA._converted = true;
                            break;
                        }
                        else if (lineB._x1 >= lineA._x1 && lineB._x2 <= lineA._x2)
                        {
                            lineB._mode = "hm";
                            lineB._converted = true;
                        }
                    }
                    else if (lineA._mode == "v" && Math.Abs(lineA._x1 - lineB._x1) < 0.01)
                    {
                        if (lineA._y1 >= lineB._y1 && lineA._y2 <= lineB._y2)
                        {
                            lineA._mode = "vm";
                            lineA._converted = true;
                            break;
                        }
                        else if (lineB._y1 >= lineA._y1 && lineB._y2 <= lineA._y2)
                        {
                            lineB._mode = "vm";
                            lineB._converted = true;
                        }
                    }
                }
            }

            // Second pass: a chain starts at the first unconsumed segment, then any later
            // unconsumed segment whose start or end meets the chain's tail chkpt within 0.01 is
            // attached, its other end becoming the new tail.
            List<Point> ptlist = new List<Point>();
            Point chkpt;
            chkpt.x = chkpt.y = 0;
            // Set true once a segment is attached to the current chain; a chain with none attached
            // is cleared below so another unconsumed segment can start a new one.
            bool isclosed = false;
            int firstindex = 0;
            int trycnt = 0;
            for (int index = 0; index < count; index++)
            {
                Line fLine = _lines[index];
                if (!fLine._converted)
                {
                    if (ptlist.Count == 0)
                    {
                        fLine._converted = true;
                        chkpt = new Point();
                        chkpt.x = fLine._x1;
                        chkpt.y = fLine._y1;
                        ptlist.Add(chkpt);
                        chkpt = new Point();
                        chkpt.x = fLine._x2;
                        chkpt.y = fLine._y2;
                        ptlist.Add(chkpt);
                        isclosed = false;
                        firstindex = index;
                    }
                    // Scans from the current index forward only, so a matching segment earlier in
                    // the list is missed on this pass; the retry below covers that.
                    for (int next = index; next < count; next++)
                    {
                        Line xLine = _lines[next];
                        if (xLine._converted) continue;
                        // Segment direction does not matter: a match at either end adds the
                        // opposite end.
                        if (Math.Abs(xLine._x1 - chkpt.x) < 0.01 && Math.Abs(xLine._y1 - chkpt.y) < 0.01)
                        {
                            chkpt = new Point();
                            chkpt.x = xLine._x2;
                            chkpt.y = xLine._y2;
                            ptlist.Add(chkpt);
                            xLine._converted = true;
                            isclosed = true;
                            continue;
                        }
                        else if (Math.Abs(xLine._x2 - chkpt.x) < 0.01 && Math.Abs(xLine._y2 - chkpt.y) < 0.01)
                        {
                            chkpt = new Point();
                            chkpt.x = xLine._x1;
                            chkpt.y = xLine._y1;
                            ptlist.Add(chkpt);
                            xLine._converted = true;
                            isclosed = true;
                            continue;
                        }
                    }
                    if (!isclosed)
                        ptlist.Clear();
                }
                // Retry: when the last segment is reached with an open chain of three or more
                // points, the scan restarts just after the chain's first segment, because the loop
                // increment adds one to firstindex; a second failure ends the search.
                if (index == count - 1 && ptlist.Count > 2)  // retry
                {
                    if (Math.Abs(ptlist[0].x - chkpt.x) > 0.01 || Math.Abs(ptlist[0].y - chkpt.y) > 0.01)
                    {
                        if (trycnt++ > 0) break;
                        index = firstindex;
                    }
                }
            }
            // Closed only if the tail is back on the first point; that repeated last point is left
            // out. Example: segments (0,0)-(10,0), (10,0)-(10,10), (10,10)-(0,10), (0,10)-(0,0)
            // chain to five points and yield Points 0,0 10,0 10,10 0,10.
            if (ptlist.Count > 2 && Math.Abs(ptlist[0].x - chkpt.x) < 0.01 && Math.Abs(ptlist[0].y - chkpt.y) < 0.01)
            {
                count = ptlist.Count;
                polygon = "<Polygon Points=\"";
                for (int index = 0; index < count - 1; index++)
                {
                    polygon += ptlist[index].x.ToString(CultureInfo.InvariantCulture.NumberFormat) + "," + ptlist[index].y.ToString(CultureInfo.InvariantCulture.NumberFormat) + " ";
                }
                polygon += "\"/>\r\n";
            }
            return polygon;
        }

        /// <summary>
        /// Wraps the markup in a UserControl whose Canvas is moved to the viewer's centre, so the
        /// icon's origin point appears mid-view; an 800 by 600 viewer gives a translation of 400,
        /// 300. The scale transform is identity.
        /// </summary>
        public string GenStandAloneXaml(Parser parser)
        {
            double dX, dY;
            dX = parser.ViewerWidth / 2;
            dY = parser.ViewerHeight / 2;
            string xamlcode = "<UserControl xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\">";
            xamlcode += "<Canvas><Canvas.RenderTransform><TransformGroup>";
            xamlcode += "<TranslateTransform X=\"" + dX.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\" Y=\""
                + dY.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"/>";
            xamlcode += "<ScaleTransform ScaleX=\"1\" ScaleY=\"1\" />";
            xamlcode += "</TransformGroup></Canvas.RenderTransform>";
            xamlcode += _xamlcode;
            xamlcode += "</Canvas></UserControl>";
            return xamlcode;
        }

        /// <summary>
        /// Writes the markup inside a Canvas translated to the base point converted by the parser
        /// and rotated by angle degrees about that same point; the stored origin is used unless _bx
        /// alone is zero, in which case the caller's bx and by are.
        /// </summary>
        public void GenXaml(StreamWriter sw, double bx, double by, double angle, Parser parser)
        {
            double dX, dY;
            if (_bx == 0.0)
                parser.ConvCoord(bx, by, out dX, out dY);
            else
                parser.ConvCoord(_bx, _by, out dX, out dY);
            sw.WriteLine("<Canvas>");
            sw.WriteLine("<Canvas.RenderTransform>");
            sw.WriteLine("<TransformGroup>");
            sw.WriteLine("<TranslateTransform X=\"" + dX.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\" Y=\""
                + dY.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"/>");
            sw.WriteLine("<RotateTransform Angle=\"" + angle.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\" "
                + "CenterX=\"" + dX.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\" "
                + "CenterY=\"" + dY.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"/>");
            sw.WriteLine("</TransformGroup>");
            sw.WriteLine("</Canvas.RenderTransform>");
            sw.WriteLine(_xamlcode);
            sw.WriteLine("</Canvas>");
        }

        /// <summary>
        /// Writes an Icon element with Range, Xaml and Svg children under root; the Xaml and SVG go
        /// into CDATA sections so their markup is kept as text.
        /// </summary>
        public void GenXml(XmlNode root, bool analytics=false)
        {
            XmlElement icon = AddElement("Icon", root);
            XmlElement range = AddElement("Range", icon);
            // With no base origin the bounds are written as stored; otherwise the corners (MinX,
            // MaxY) and (MaxX, MinY) are passed through the parser's coordinate conversion and
            // give MinX/MinY and MaxX/MaxY respectively.
            if (_bx == 0.0 && _by == 0.0)
            {
                AddAttribute(range, "MinX", _MinX.ToString(CultureInfo.InvariantCulture.NumberFormat));
                AddAttribute(range, "MinY", _MinY.ToString(CultureInfo.InvariantCulture.NumberFormat));
                AddAttribute(range, "MaxX", _MaxX.ToString(CultureInfo.InvariantCulture.NumberFormat));
                AddAttribute(range, "MaxY", _MaxY.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
            else
            {
                double x, y;
                _parser.ConvCoord(_MinX, _MaxY, out x, out y);
                AddAttribute(range, "MinX", x.ToString(CultureInfo.InvariantCulture.NumberFormat));
                AddAttribute(range, "MinY", y.ToString(CultureInfo.InvariantCulture.NumberFormat));
                _parser.ConvCoord(_MaxX, _MinY, out x, out y);
                AddAttribute(range, "MaxX", x.ToString(CultureInfo.InvariantCulture.NumberFormat));
                AddAttribute(range, "MaxY", y.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
            XmlElement xaml = AddElement("Xaml", icon);
            XmlCDataSection xamlsection = root.OwnerDocument.CreateCDataSection(_xamlcode);
            xaml.AppendChild(xamlsection);

            // SVG is converted once and cached; the analytics Column element is added only on the
            // call that performs the conversion.
            if (_svgcode == null)
            {
                string options = "";
                XmlDocument doc = new XmlDocument();
                // _xamlcode is a run of sibling elements, so it is wrapped in one root to form a
                // loadable document; markup that is not well-formed makes LoadXml throw.
                doc.LoadXml("<root>" + _xamlcode + "</root>");
                string svgcode = SVGConverter.ConvElements(options, doc.DocumentElement);
                _svgcode = svgcode;
                if (analytics)
                {
                    XmlDocument svgdoc = new XmlDocument();
                    svgdoc.LoadXml("<r>" + svgcode + "</r>");
                    // Looks for a direct child rect whose fill is the reference url(#linearx) and
                    // copies its position and size into a Column element.
                    XmlNode rectnode = svgdoc.DocumentElement.SelectSingleNode("rect[@fill='url(#linearx)']");
                    if (rectnode != null)
                    {
                        XmlElement column = AddElement("Column", icon);
                        AddAttribute(column, "x", GetAttribute(rectnode, "x"));
                        AddAttribute(column, "y", GetAttribute(rectnode, "y"));
                        AddAttribute(column, "width", GetAttribute(rectnode, "width"));
                        AddAttribute(column, "height", GetAttribute(rectnode, "height"));
                    }
                }
            }
            XmlElement svg = AddElement("Svg", icon);
            XmlCDataSection svgsection = root.OwnerDocument.CreateCDataSection(_svgcode);
            svg.AppendChild(svgsection);
        }

        /// <summary>
        /// Reads the Min and Max children, then scales all four bounds; unlike shape coordinates,
        /// they are not shifted by the base origin.
        /// </summary>
        private void GetExtent(XmlNode oRoot)
        {
            foreach (XmlNode node in oRoot.ChildNodes)
            {
                switch (node.Name)
                {
                    case "Min":
                        _MinX = double.Parse(node.Attributes["X"].Value, CultureInfo.InvariantCulture.NumberFormat);
                        _MinY = double.Parse(node.Attributes["Y"].Value, CultureInfo.InvariantCulture.NumberFormat);
                        break;
                    case "Max":
                        _MaxX = double.Parse(node.Attributes["X"].Value, CultureInfo.InvariantCulture.NumberFormat);
                        _MaxY = double.Parse(node.Attributes["Y"].Value, CultureInfo.InvariantCulture.NumberFormat);
                        break;
                }
            }
            _MinX *= _scale;
            _MinY *= _scale;
            _MaxX *= _scale;
            _MaxY *= _scale;
        }

        /// <summary>
        /// get presentation values
        /// </summary>
        void GetPresentation(XmlNode node)
        {
        }

        /// <summary>
        /// Line generation
        /// </summary>
        private string LineGen(XmlNode oRoot)
        {
            // Two Coordinate children give the ends. X goes through ConvCoordX; Y goes through
            // ConvCoordY and is negated so larger source Y lies higher on the canvas, whose Y axis
            // points down. Example: _bx 100, _by 50, scale 2 and a coordinate (110, 60) give (20,
            // -20). A third Coordinate overflows the arrays and throws; a missing one leaves that
            // end at 0,0.
            double[] dX = new double[2];
            double[] dY = new double[2];
            int n = 0;
            Line line;
            foreach (XmlNode oNode in oRoot.ChildNodes)
            {
                if ("Coordinate" == oNode.Name)
                {
                    dX[n] = ConvCoordX(double.Parse(oNode.Attributes["X"].Value, CultureInfo.InvariantCulture.NumberFormat));
                    dY[n] = -ConvCoordY(double.Parse(oNode.Attributes["Y"].Value, CultureInfo.InvariantCulture.NumberFormat));
                    n++;
                }
                else if (oNode.Name == "Presentation")
                    GetPresentation(oNode);
            }
            // Every line is also recorded for polygon recovery, whether or not the root is
            // Equipment.
            line = new Line(dX[0], dY[0], dX[1], dY[1]);
            _lines.Add(line);
            return "<Line Stroke=\"Black\" " +
                "X1=\"" + dX[0].ToString(CultureInfo.InvariantCulture.NumberFormat) + "\" "
                + "Y1=\"" + dY[0].ToString(CultureInfo.InvariantCulture.NumberFormat) + "\" "
                + "X2=\"" + dX[1].ToString(CultureInfo.InvariantCulture.NumberFormat) + "\" "
                + "Y2=\"" + dY[1].ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"/>\r\n";
        }

        /// <summary>
        /// PolyLine generation
        /// </summary>
        private string PolyLineGen(XmlNode oRoot)
        {
            // NumPoints sizes the arrays, so more Coordinate children than that throw; points
            // convert as in LineGen.
            string xamlcode = "";
            int numpoints = int.Parse(oRoot.Attributes["NumPoints"].Value);
            bool bReverse = oRoot.Attributes["Reverse"] != null;
            bool isnofill = (oRoot.Attributes["NoFill"] != null) | _nofill;
            double[] dX = new double[numpoints];
            double[] dY = new double[numpoints];
            int i = 0;
            foreach (XmlNode oNode in oRoot.ChildNodes)
            {
                if (oNode.Name == "Coordinate")
                {
                    dX[i] = ConvCoordX(double.Parse(oNode.Attributes["X"].Value, CultureInfo.InvariantCulture.NumberFormat));
                    dY[i] = -ConvCoordY(double.Parse(oNode.Attributes["Y"].Value, CultureInfo.InvariantCulture.NumberFormat));
                    i++;
                }
            }
            // A polyline becomes a filled polygon only when fill is allowed and its first and last
            // points lie within 0.1 of each other, a looser tolerance than the 0.01 used for
            // segment chaining.
            bool isclosed = false;
            if (!isnofill)
            {
                if (Math.Abs(dX[0] - dX[numpoints - 1]) < 0.1 && Math.Abs(dY[0] - dY[numpoints - 1]) < 0.1)
                    isclosed = true;
            }

            if (isclosed)
                xamlcode = "<Polygon Points=\"";
            else
                xamlcode = "<Polyline Stroke=\"Black\" Points=\"";
            // Bounding box of the points, started from sentinels far outside any coordinate,
            // decides the gradient direction.
            double minx = 1e20, maxx = -1e20;
            double miny = 1e20, maxy = -1e20;
            for (int index = 0; index < i; index++)
            {
                if (dX[index] < minx)
                    minx = dX[index];
                if (dX[index] > maxx)
                    maxx = dX[index];
                if (dY[index] < miny)
                    miny = dY[index];
                if (dY[index] > maxy)
                    maxy = dY[index];

                xamlcode += dX[index].ToString(CultureInfo.InvariantCulture.NumberFormat) + "," + dY[index].ToString(CultureInfo.InvariantCulture.NumberFormat) + " ";
            }
            if (isclosed)
            {
                xamlcode += "\">\r\n";
                xamlcode += "<Polygon.Fill>\r\n";
                // Taller than wide gives a left-to-right gradient, wider than tall a top-to-bottom
                // one, and Reverse swaps them; a square box gets top-to-bottom either way.
                // Example: a 20-wide, 100-tall outline without Reverse shades across its width.
                if ((!bReverse && maxy - miny > maxx - minx) || (bReverse && maxy - miny < maxx - minx))
                    xamlcode += "<LinearGradientBrush StartPoint=\"0,0.5\" EndPoint=\"1,0.5\">\r\n";
                else
                    xamlcode += "<LinearGradientBrush StartPoint=\"0.5,0\" EndPoint=\"0.5,1\">\r\n";
                xamlcode += "<LinearGradientBrush.GradientStops>\r\n";
                // Dark at both edges with a light band between offsets 0.45 and 0.55.
                xamlcode += "<GradientStop Color=\"Black\" Offset=\"0.0\" />\r\n";
                xamlcode += "<GradientStop Color=\"#EEEEEE\" Offset=\"0.45\" />\r\n";
                xamlcode += "<GradientStop Color=\"#EEEEEE\" Offset=\"0.55\" />\r\n";
                xamlcode += "<GradientStop Color=\"Black\" Offset=\"1.0\" />\r\n";
                xamlcode += "</LinearGradientBrush.GradientStops>\r\n";
                xamlcode += "</LinearGradientBrush>\r\n";
                xamlcode += "</Polygon.Fill>\r\n";
                xamlcode += "</Polygon>\r\n";
            }
            else
                xamlcode += "\"/>\r\n";
            return xamlcode;
        }

        /// <summary>
        /// Generate curve element
        /// </summary>
        private string CurveGen(XmlNode oRoot)
        {
            // StartAngle and EndAngle are in degrees. If several Circle or Ellipse children exist,
            // the last one's arc is returned, and with none the result is empty.
            string xamlcode = "";
            double dStartAngle = double.Parse(oRoot.Attributes["StartAngle"].Value, CultureInfo.InvariantCulture.NumberFormat);   // degree
            double dEndAngle = double.Parse(oRoot.Attributes["EndAngle"].Value, CultureInfo.InvariantCulture.NumberFormat);     // degree
            foreach (XmlNode oNode in oRoot.ChildNodes)
            {
                if (oNode.Name == "Circle")
                    xamlcode = ArcGen(oNode, dStartAngle, dEndAngle, 0);
                else if (oNode.Name == "Ellipse")
                    xamlcode = ArcGen(oNode, dStartAngle, dEndAngle, 1);
            }
            return xamlcode;
        }

        /// <summary>
        /// Builds a Path with one elliptical arc segment. Radii are only scaled, the Position child
        /// gives the centre in converted coordinates, and its Reference child gives the direction
        /// of the zero-angle axis.
        /// </summary>
        private string ArcGen(XmlNode oRoot, double dStartAngle, double dEndAngle, int type)
        // type=0:circle,1:ellipse
        {
            string xamlcode = "";
            double dPrimary, dSecondary;
            if (type == 0)
                dSecondary = dPrimary = ConvCoord(double.Parse(oRoot.Attributes["Radius"].Value, CultureInfo.InvariantCulture.NumberFormat));
            else
            {
                dPrimary = ConvCoord(double.Parse(oRoot.Attributes["PrimaryAxis"].Value, CultureInfo.InvariantCulture.NumberFormat));
                dSecondary = ConvCoord(double.Parse(oRoot.Attributes["SecondaryAxis"].Value, CultureInfo.InvariantCulture.NumberFormat));
            }
            double dAbsX = 0.0, dAbsY = 0.0;
            double dRefX = 0.0, dRefY = 0.0;
            double dAngleOffset;
            foreach (XmlNode oNode in oRoot.ChildNodes)
            {
                if (oNode.Name == "Position")
                {
                    GetPosition(oNode, out dAbsX, out dAbsY);
                    GetReference(oNode, out dRefX, out dRefY);
                    break;
                }
            }
            // The reference vector's angle in degrees is added to both angles. Example: Reference
            // (0, 1) gives an offset of 90, so StartAngle 0 becomes 90.
            dAngleOffset = Math.Atan2(dRefY, dRefX) / Math.PI * 180.0d;
            // For an ellipse whose reference lies along Y, the radii are swapped so the primary
            // axis length is applied along Y.
            if (dRefY != 0 && dRefX == 0 && type == 1)
            {
                double temp = dSecondary;
                dSecondary = dPrimary;
                dPrimary = temp;
            }
            dStartAngle += dAngleOffset;
            dEndAngle += dAngleOffset;
            double xStart, yStart, xEnd, yEnd;
            // End points are centre plus radius times cosine for X and centre minus radius times
            // sine for Y, the minus matching the canvas's downward Y. Example: centre (0,0),
            // radius 10, angles 0 and 90, Reference (1,0) give start (10,0) and end very near
            // (0,-10).
            xStart = dAbsX + dPrimary * Math.Cos(dStartAngle / 180.0d * Math.PI);
            yStart = dAbsY - dSecondary * Math.Sin(dStartAngle / 180.0d * Math.PI);
            xEnd = dAbsX + dPrimary * Math.Cos(dEndAngle / 180.0d * Math.PI);
            yEnd = dAbsY - dSecondary * Math.Sin(dEndAngle / 180.0d * Math.PI);
            double dAngle = dEndAngle - dStartAngle;
            // The large-arc flag is set only when the span exceeds 180 degrees; a negative span
            // keeps it 0. The sweep flag is always 0.
            int largearc = 0;
            if (dAngle < 0)
            {
                dAngle = -dAngle;
                largearc = 0;
            }
            else if (dAngle > 180)
            {
                largearc = 1;
                dAngle = 360 - dAngle;
            }
            int sweep = 0;
            // Gradient centre in the Path's relative box: the fraction where the centre falls
            // between end and start. When the ends share X or Y within 0.1, the offset start angle
            // picks 1 or 0 instead. Example: centre X 0, start X 10 and end X near 0 give about 0.
            string radx = "0.5", rady = "0.5";
            if (Math.Abs(xStart - xEnd) > 0.1)
                radx = ((dAbsX - xEnd) / (xStart - xEnd)).ToString(CultureInfo.InvariantCulture.NumberFormat);
            else
            {
                if (dStartAngle >= 90)
                    radx = "1";
                else
                    radx = "0";
            }
            if (Math.Abs(yStart - yEnd) > 0.1)
                rady = ((dAbsY - yEnd) / (yStart - yEnd)).ToString(CultureInfo.InvariantCulture.NumberFormat);
            else
            {
                if (dStartAngle >= 180)
                    rady = "0";
                else
                    rady = "1";
            }
            xamlcode = "<Path \r\n";
            // _nofill chooses between a black stroke and the radial gradient fill added below.
            if (_nofill)
                xamlcode += "Stroke=\"Black\" ";
            xamlcode += "Data=\"M " + xStart.ToString(CultureInfo.InvariantCulture.NumberFormat) + "," + yStart.ToString(CultureInfo.InvariantCulture.NumberFormat)
                + " A " + dPrimary.ToString(CultureInfo.InvariantCulture.NumberFormat) + "," + dSecondary.ToString(CultureInfo.InvariantCulture.NumberFormat)
                + " 0 " + largearc.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + sweep.ToString()
                + " " + xEnd.ToString(CultureInfo.InvariantCulture.NumberFormat) + "," + yEnd.ToString(CultureInfo.InvariantCulture.NumberFormat) + " \" >\r\n";
            if (!_nofill)
            {
                xamlcode += "<Path.Fill>\r\n";
                xamlcode += "<RadialGradientBrush GradientOrigin=\"0.5,0.5\" Center=\"" + radx + "," + rady + "\" RadiusX=\"0.5\" RadiusY=\"1.0\" >\r\n";
                xamlcode += "<RadialGradientBrush.GradientStops>\r\n";
                xamlcode += "<GradientStop Color=\"#eeeeee\" Offset=\"0.0\" />"
                          + "<GradientStop Color=\"Black\" Offset=\"1.0\" />\r\n";
                xamlcode += "</RadialGradientBrush.GradientStops>\r\n";
                xamlcode += "</RadialGradientBrush></Path.Fill>\r\n";
            }
            // An XML comment recording the reference vector and offset start angle is left inside
            // the Path and becomes part of _xamlcode.
            xamlcode += "<!-- " + dRefX.ToString(CultureInfo.InvariantCulture.NumberFormat)
                + " " + dRefY.ToString(CultureInfo.InvariantCulture.NumberFormat)
                + " " + dStartAngle.ToString(CultureInfo.InvariantCulture.NumberFormat) + " -->";
            xamlcode += "</Path>\r\n";
            return xamlcode;
        }

        /// <summary>
        /// Circle generation
        /// </summary>
        private string CircleGen(XmlNode oRoot)
        {
            // Emits an Ellipse placed by its top-left corner, centre minus radius on each axis,
            // with width and height the scaled diameter. Example: centre (30, -20) and scaled
            // radius 5 give Top -25, Left 25, Width and Height 10. With no Position child the
            // centre is 0,0.
            string xamlcode = "";
            bool isnofill = (oRoot.Attributes["NoFill"] != null) | _nofill;
            double dR = ConvCoord(double.Parse(oRoot.Attributes["Radius"].Value, CultureInfo.InvariantCulture.NumberFormat));
            double dD = dR * 2;
            double dX = 0.0, dY = 0.0;
            foreach (XmlNode oNode in oRoot.ChildNodes)
            {
                if (oNode.Name == "Position")
                {
                    GetPosition(oNode, out dX, out dY);
                    break;
                }
            }
            double dTop = dY - dR;
            double dLeft = dX - dR;
            xamlcode = "<Ellipse ";
            xamlcode += "Canvas.Top=\"" + dTop.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\" ";
            xamlcode += "Canvas.Left=\"" + dLeft.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\" ";
            xamlcode += "Width=\"" + dD.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\" ";
            xamlcode += "Height=\"" + dD.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\" ";
            // NoFill or _nofill gives a black outline; otherwise a radial gradient runs from a
            // light centre to a black edge.
            if (isnofill)
                xamlcode += "Stroke=\"Black\">\r\n";
            else
            {
                xamlcode += ">\r\n";
                xamlcode += "<Ellipse.Fill>\r\n";
                xamlcode += "<RadialGradientBrush>\r\n";
                xamlcode += "<RadialGradientBrush.GradientStops>\r\n";
                xamlcode += "<GradientStop Color=\"#eeeeee\" Offset=\"0.0\" />\r\n";
                xamlcode += "<GradientStop Color=\"Black\" Offset=\"1.0\" />\r\n";
                xamlcode += "</RadialGradientBrush.GradientStops>\r\n";
                xamlcode += "</RadialGradientBrush>\r\n";
                xamlcode += "</Ellipse.Fill>\r\n";
            }

            xamlcode += "</Ellipse>\r\n";
            return xamlcode;
        }

        /// <summary>
        /// Ellipse generation
        /// </summary>
        private string EllipseGen(XmlNode oRoot)
        {
            // Placed like CircleGen, with PrimaryAxis as the horizontal radius and SecondaryAxis
            // as the vertical one; no rotation is applied, and only _nofill, not a NoFill
            // attribute, decides between outline and gradient fill.
            string xamlcode = "";
            double dXradius = ConvCoord(double.Parse(oRoot.Attributes["PrimaryAxis"].Value, CultureInfo.InvariantCulture.NumberFormat));
            double dYradius = ConvCoord(double.Parse(oRoot.Attributes["SecondaryAxis"].Value, CultureInfo.InvariantCulture.NumberFormat));
            double dXdiameter = dXradius * 2;
            double dYdiameter = dYradius * 2;
            double dX = 0.0, dY = 0.0;
            foreach (XmlNode oNode in oRoot.ChildNodes)
            {
                if (oNode.Name == "Position")
                {
                    GetPosition(oNode, out dX, out dY);
                    break;
                }
            }
            double dTop = dY - dYradius;
            double dLeft = dX - dXradius;
            xamlcode = "<Ellipse ";
            xamlcode += "Canvas.Top=\"" + dTop.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\" ";
            xamlcode += "Canvas.Left=\"" + dLeft.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\" ";
            xamlcode += "Width=\"" + dXdiameter.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\" ";
            xamlcode += "Height=\"" + dYdiameter.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\" ";
            if (_nofill)
                xamlcode += "Stroke=\"Black\" ";
            xamlcode += ">\r\n";
            if (!_nofill)
            {
                xamlcode += "<Ellipse.Fill>\r\n";
                xamlcode += "<RadialGradientBrush>\r\n";
                xamlcode += "<RadialGradientBrush.GradientStops>\r\n";
                xamlcode += "<GradientStop Color=\"#eeeeee\" Offset=\"0.0\" />\r\n";
                xamlcode += "<GradientStop Color=\"Black\" Offset=\"1.0\" />\r\n";
                xamlcode += "</RadialGradientBrush.GradientStops>\r\n";
                xamlcode += "</RadialGradientBrush>\r\n";
                xamlcode += "</Ellipse.Fill>\r\n";
            }
            xamlcode += "</Ellipse>\r\n";
            return xamlcode;
        }

        /// <summary>
        /// Text generation
        /// </summary>
        private string TextGen(XmlNode oRoot)
        {
            // Places text in a Viewbox that stretches it into a box twice the scaled Width and
            // Height, its top half the box height above the Position point so the text is centred
            // vertically there.
            string xamlcode = "";
            string value = "";
            if (oRoot.Attributes["String"] != null)
                value = oRoot.Attributes["String"].Value;
            string sJustification = oRoot.Attributes["Justification"].Value;
            int iTextAngle = int.Parse(oRoot.Attributes["TextAngle"].Value);
            double dWidth = ConvCoord(double.Parse(oRoot.Attributes["Width"].Value, CultureInfo.InvariantCulture.NumberFormat)) * 2;
            double dHeight = ConvCoord(double.Parse(oRoot.Attributes["Height"].Value, CultureInfo.InvariantCulture.NumberFormat)) * 2;
            double dAbsX, dAbsY;
            dAbsX = 0.0;
            dAbsY = 0.0;
            foreach (XmlNode oNode in oRoot.ChildNodes)
            {
                if (oNode.Name == "Position")
                {
                    GetPosition(oNode, out dAbsX, out dAbsY);
                    break;
                }
            }
            dAbsY -= dHeight / 2;
            // Without a String attribute, each String child becomes its own line stacked one box
            // height apart, its width proportional to its length against the longest. Example: box
            // width 60 and children AB and ABCD give widths 30 and 60.
            if (value == "")
            {
                int max = 0;
                foreach (XmlNode oNode in oRoot.ChildNodes)
                {
                    if (oNode.Name == "String")
                    {
                        string sValue = oNode.Attributes["Value"].Value;
                        if (sValue.Length > max)
                            max = sValue.Length;
                    }
                }
                foreach (XmlNode oNode in oRoot.ChildNodes)
                {
                    if (oNode.Name == "String")
                    {
                        string sValue = oNode.Attributes["Value"].Value;
                        double width = dWidth * sValue.Length / max;
                        xamlcode += "<Viewbox Stretch=\"Uniform\" ";
                        xamlcode += "Canvas.Top=\"" + dAbsY.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\" ";
                        xamlcode += "Canvas.Left=\"" + dAbsX.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\" ";
                        xamlcode += "Width=\"" + width.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\" ";
                        xamlcode += "Height=\"" + dHeight.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\">";
                        xamlcode += "<TextBlock Text=\"" + sValue + "\" TextAlignment=\"Left\"/>";
                        xamlcode += "</Viewbox>";
                        dAbsY += dHeight;
                    }
                }
            }
            else
            {
                xamlcode = "<Viewbox Stretch=\"Uniform\" ";
                xamlcode += "Canvas.Top=\"" + dAbsY.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\" ";
                xamlcode += "Canvas.Left=\"" + dAbsX.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\" ";
                xamlcode += "Width=\"" + dWidth.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\" ";
                xamlcode += "Height=\"" + dHeight.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\">";
                xamlcode += "<TextBlock Text=\"" + value + "\"/>";
                xamlcode += "</Viewbox>";
            }
            return xamlcode;
        }

        /// <summary>
        /// Get xy position
        /// </summary>
        private void GetPosition(XmlNode oRoot, out double dX, out double dY)
        {
            // Defaults to 0,0 when there is no Location child; if several exist the last wins.
            // Points convert as in LineGen, with Y negated.
            dX = dY = 0.0;
            foreach (XmlNode oNode in oRoot.ChildNodes)
            {
                if (oNode.Name == "Location")
                {
                    dX = ConvCoordX(double.Parse(oNode.Attributes["X"].Value, CultureInfo.InvariantCulture.NumberFormat));
                    dY = -ConvCoordY(double.Parse(oNode.Attributes["Y"].Value, CultureInfo.InvariantCulture.NumberFormat));
                }
            }
        }

        /// <summary>
        /// Get reference
        /// </summary>
        private void GetReference(XmlNode oRoot, out double refX, out double refY)
        {
            // Kept raw, neither shifted nor scaled: ArcGen uses only its direction and whether
            // each part is zero.
            refX = refY = 0.0;
            foreach (XmlNode oNode in oRoot.ChildNodes)
            {
                if (oNode.Name == "Reference")
                {
                    refX = double.Parse(oNode.Attributes["X"].Value, CultureInfo.InvariantCulture.NumberFormat);
                    refY = double.Parse(oNode.Attributes["Y"].Value, CultureInfo.InvariantCulture.NumberFormat);
                }
            }
        }

        /// <summary>
        /// For lengths such as radii and axes: scaled only, with no origin shift.
        /// </summary>
        private double ConvCoord(double dX)
        {
            return dX * _scale;
        }

        /// <summary>
        /// Convert coordinate
        /// </summary>
        private double ConvCoordX(double dX)
        {
            // Point coordinates are shifted by the base origin, then scaled. Example: _bx 100,
            // scale 0.5 and X 140 give 20.
            return (dX - _bx) * _scale;
        }

        /// <summary>
        /// Convert coordinate
        /// </summary>
        private double ConvCoordY(double dY)
        {
            // Callers negate this result for canvas use.
            return (dY - _by) * _scale;
        }
    }
}
