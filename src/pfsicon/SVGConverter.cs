/*
 * Turns the child shapes of a XAML element into one string of SVG markup. ConvElements walks the
 * children once and emits an SVG element for each Line, Polyline, Ellipse, Path and Polygon. Paint
 * gives each of these its stroke and fill, and records every gradient id it references in a shared
 * list. After the walk, Defs turns that list into a defs block placed before the shapes, so each
 * url reference has a definition. Numbers are parsed and printed in the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace pfsicon
{
    /// <summary>
    /// Converts the XAML elements of an icon to SVG elements
    /// </summary>
    public static class SVGConverter
    {
        /// <summary>
        /// SVG code of root's child elements, with the gradients they use defined in a defs element
        /// </summary>
        public static string ConvElements(string options, XmlNode root)
        {
            string svgcode = "";
            // Gradient ids in order of first use, each listed once. Paint fills the list during
            // the walk and Defs reads it only afterwards, which is why the defs are put in front
            // only at the return.
            List<string> gradients = new List<string>();
            foreach (XmlNode node in root.ChildNodes)
            {
                // Other nodes, such as XML comments or a TextBlock, add nothing to the output.
                switch (node.Name)
                {
                    case "Line":
                        svgcode += "<line x1=\"" + GetAttribute(node, "X1") + "\" y1=\"" + GetAttribute(node, "Y1")
                            + "\" x2=\"" + GetAttribute(node, "X2") + "\" y2=\"" + GetAttribute(node, "Y2") + "\""
                            + Paint(node, null, gradients) + "/>";
                        break;
                    case "Polyline":
                        svgcode += "<polyline points=\"" + GetAttribute(node, "Points").Trim() + "\"" + Paint(node, null, gradients) + "/>";
                        break;
                    // An Ellipse.Fill child of any kind selects the radial gradient; without one
                    // the ellipse is unfilled.
                    case "Ellipse":
                        double width = Number(node, "Width");
                        double height = Number(node, "Height");
                        // SVG wants a centre and radii where XAML gives a box, so Canvas.Left -3
                        // with Width 6 gives cx 0 and rx 3.
                        svgcode += "<ellipse cx=\"" + ToString(Number(node, "Canvas.Left") + width / 2)
                            + "\" cy=\"" + ToString(Number(node, "Canvas.Top") + height / 2)
                            + "\" rx=\"" + ToString(width / 2) + "\" ry=\"" + ToString(height / 2) + "\""
                            + Paint(node, node.SelectSingleNode("Ellipse.Fill") != null ? "radial" : null, gradients) + "/>";
                        break;
                    case "Path":
                        // Data is passed on with only its outer whitespace trimmed, so it has to
                        // be path syntax that SVG also accepts.
                        svgcode += "<path d=\"" + GetAttribute(node, "Data").Trim() + "\""
                            + Paint(node, node.SelectSingleNode("Path.Fill") != null ? "radial" : null, gradients) + "/>";
                        break;
                    case "Polygon":
                        svgcode += PolygonGen(node, gradients);
                        break;
                }
            }
            return Defs(gradients) + svgcode;
        }

        /// <summary>
        /// A shaded body : rect where the points are the corners of an axis-parallel rectangle, else polygon
        /// </summary>
        private static string PolygonGen(XmlNode node, List<string> gradients)
        {
            List<double> p = Numbers(GetAttribute(node, "Points"));
            // The bounds start out of range so that the first point sets them. The loop stops
            // before an unpaired last number.
            double minx = 1e20, maxx = -1e20;
            double miny = 1e20, maxy = -1e20;
            for (int index = 0; index + 1 < p.Count; index += 2)
            {
                minx = Math.Min(minx, p[index]);
                maxx = Math.Max(maxx, p[index]);
                miny = Math.Min(miny, p[index + 1]);
                maxy = Math.Max(maxy, p[index + 1]);
            }
            // With no brush the box decides the gradient. A box taller than wide, such as 10 by
            // 20, gives linearx, whose colours change along x; a wider or square box gives
            // lineary.
            bool acrossx = maxy - miny > maxx - minx;
            XmlNode brush = node.SelectSingleNode("Polygon.Fill/LinearGradientBrush");
            if (brush != null)
            {
                // A brush overrides the box: the direction is chosen by which coordinate its
                // vector changes more in. Absent points default to 0,0 and 1,1, which is a tie and
                // gives lineary.
                List<double> start = Numbers(GetAttribute(brush, "StartPoint", "0,0"));
                List<double> end = Numbers(GetAttribute(brush, "EndPoint", "1,1"));
                acrossx = Math.Abs(end[0] - start[0]) > Math.Abs(end[1] - start[1]);
            }
            string paint = Paint(node, acrossx ? "linearx" : "lineary", gradients);
            // An accepted rectangle equals its bounding box, so 0,0 10,0 10,20 0,20 becomes x 0, y
            // 0, width 10, height 20.
            if (IsRectangle(p))
            {
                return "<rect x=\"" + ToString(minx) + "\" y=\"" + ToString(miny) + "\" width=\"" + ToString(maxx - minx)
                    + "\" height=\"" + ToString(maxy - miny) + "\"" + paint + "/>";
            }
            return "<polygon points=\"" + GetAttribute(node, "Points").Trim() + "\"" + paint + "/>";
        }

        /// <summary>
        /// True where the points (x,y pairs, the first maybe repeated at the end) go round an axis-parallel rectangle
        /// </summary>
        private static bool IsRectangle(List<double> p)
        {
            // A fifth point that repeats the first only closes the ring, so 0,0 0,5 20,5 20,0 0,0
            // counts as four corners.
            int count = p.Count / 2;
            if (count == 5 && Same(p[0], p[8]) && Same(p[1], p[9]))
                count = 4;
            if (count != 4)
                return false;
            for (int index = 0; index < 4; index++)
            {
                int next = (index + 1) % 4;
                // Equal results mean either both coordinates stay (a zero-length side) or both
                // change (a slanted side), and either case rejects the shape. The fourth side
                // wraps back to the first corner.
                if (Same(p[2 * index], p[2 * next]) == Same(p[2 * index + 1], p[2 * next + 1]))
                    return false; // each side changes one coordinate only
            }
            // opposite corners differ in both coordinates
            return !Same(p[0], p[4]) && !Same(p[1], p[5]) && !Same(p[2], p[6]) && !Same(p[3], p[7]);
        }

        /// <summary>
        /// stroke as the XAML element has it, and the fill : none or a gradient
        /// </summary>
        private static string Paint(XmlNode node, string gradient, List<string> gradients)
        {
            string paint = "";
            // The Stroke value is copied verbatim, so a XAML colour name such as Black passes
            // straight through.
            if (node.Attributes["Stroke"] != null)
                paint += " stroke=\"" + node.Attributes["Stroke"].Value + "\"";
            // Null means unfilled. Otherwise the id is recorded once, however many shapes use it.
            if (gradient == null)
                return paint + " fill=\"none\"";
            if (!gradients.Contains(gradient))
                gradients.Add(gradient);
            return paint + " fill=\"url(#" + gradient + ")\"";
        }

        /// <summary>
        /// Gradients with the colours of the XAML brushes
        /// </summary>
        private static string Defs(List<string> gradients)
        {
            if (gradients.Count == 0)
                return "";
            string defs = "<defs>";
            foreach (string gradient in gradients)
            {
                if (gradient == "radial")
                {
                    defs += "<radialGradient id=\"radial\"><stop offset=\"0\" stop-color=\"#eeeeee\"/><stop offset=\"1\" stop-color=\"Black\"/></radialGradient>";
                    continue;
                }
                // The linear gradients differ only in direction: black ends around a light band
                // from 0.45 to 0.55. The vector runs along x at mid-height for linearx and along y
                // at mid-width for lineary.
                defs += "<linearGradient id=\"" + gradient + "\" "
                    + (gradient == "linearx" ? "x1=\"0\" y1=\"0.5\" x2=\"1\" y2=\"0.5\">" : "x1=\"0.5\" y1=\"0\" x2=\"0.5\" y2=\"1\">")
                    + "<stop offset=\"0\" stop-color=\"Black\"/><stop offset=\"0.45\" stop-color=\"#EEEEEE\"/>"
                    + "<stop offset=\"0.55\" stop-color=\"#EEEEEE\"/><stop offset=\"1\" stop-color=\"Black\"/></linearGradient>";
            }
            return defs + "</defs>";
        }

        private static string GetAttribute(XmlNode node, string name, string fallback = "")
        {
            // The fallback is returned only when the attribute is absent, not when it is present
            // but empty.
            return node.Attributes[name] == null ? fallback : node.Attributes[name].Value;
        }

        private static double Number(XmlNode node, string name)
        {
            // A missing or non-numeric attribute makes double.Parse throw.
            return double.Parse(GetAttribute(node, name), CultureInfo.InvariantCulture.NumberFormat);
        }

        private static List<double> Numbers(string text)
        {
            List<double> numbers = new List<double>();
            // Commas and whitespace both separate, so "0,0 10,0" yields four numbers, and doubled
            // separators leave no empty entries.
            foreach (string s in text.Split(new char[] { ' ', ',', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                numbers.Add(double.Parse(s, CultureInfo.InvariantCulture.NumberFormat));
            }
            return numbers;
        }

        private static bool Same(double a, double b)
        {
            // Points within 0.01 of each other count as equal, so slight rounding does not stop a
            // rectangle from being recognised.
            return Math.Abs(a - b) < 0.01;
        }

        private static string ToString(double value)
        {
            // The invariant culture keeps the decimal point, so -12.5 is never written as -12,5.
            return value.ToString(CultureInfo.InvariantCulture.NumberFormat);
        }
    }
}
