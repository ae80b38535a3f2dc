/*
 * Drives the conversion. It loads an input XML document, collects the ShapeCatalogue entries as
 * Shape objects, and passes the document to a Flowsheet that builds the element tree. Catalogue
 * shapes are scanned before the flowsheet loads, so elements can find their icons by component
 * name through SearchIcon. After loading, the same object writes a XAML page, a flowsheet XML
 * document or an icon library. It also supplies ConvCoord, which elements call to turn input
 * coordinates into output ones using the flowsheet's MaxY.
 */
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace ISOParser
{
    public class Parser
    {
        private XmlDocument inDoc;
        private XmlDocument outDoc;
        private List<Shape> _shapes;
        /// <summary>
        /// GenericAttributes node from the input, copied unchanged into GenXml output when present.
        /// </summary>
        private XmlNode _config;
        public double ViewerWidth { get; set; }
        public double ViewerHeight { get; set; }
        internal Flowsheet _flowsheet;
        public Parser()
        {
            outDoc = new XmlDocument();
            outDoc.LoadXml("<root></root>");
            _shapes = new List<Shape>();
            _flowsheet = new Flowsheet(this);
        }
        /// <summary>
        /// Returns the placeholder document made by the constructor, whose root the flowsheet
        /// receives as its output node; the other overload passes null instead.
        /// </summary>
        public XmlDocument Load(string path)
        {
            inDoc = new XmlDocument();
            inDoc.Load(path);
            _config = inDoc.DocumentElement.SelectSingleNode("GenericAttributes");
            ScanSymbols(inDoc);
            _flowsheet.Load(inDoc.DocumentElement, outDoc.DocumentElement);
            return outDoc;
        }
        public void Load(XmlDocument doc)
        {
            inDoc = doc;
            _config = inDoc.DocumentElement.SelectSingleNode("GenericAttributes");
            ScanSymbols(inDoc);
            _flowsheet.Load(inDoc.DocumentElement, null);
        }
        /// <summary>
        /// Each child of ShapeCatalogue becomes one Shape, added to the list before it loads, in
        /// document order.
        /// </summary>
        private void ScanSymbols(XmlDocument doc)
        {
            XmlNode symcat = doc.DocumentElement.SelectSingleNode("ShapeCatalogue");
            if (symcat == null)
                return; // didn't use symbols
            foreach (XmlNode n in symcat.ChildNodes)
            {
                Shape shape = new Shape(this);
                _shapes.Add(shape);
                shape.Load(n, null);
            }
        }
        /// <summary>
        /// Linear search returning the first shape whose component name matches exactly, or null
        /// when none matches, which callers treat as having no catalogue icon.
        /// </summary>
        public Icon SearchIcon(string name)
        {
            foreach (Shape s in _shapes)
            {
                if (s.ComponentName == name)
                {
                    return s.Icon;
                }
            }
            return null;
        }
        public string Report(XmlNode node, string ID, string typename, out string code)
        {
            return _flowsheet.Report(node, ID, typename, out code);
        }
        /// <summary>
        /// Page size is fixed at 1200 by 700 and scale at 1, whatever the drawing's extent.
        /// </summary>
        public void GenXamlFile(StreamWriter sw)
        {
            string code = "<Page xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"\r\n";
            code += "Width=\"1200\" Height=\"700\">";
            sw.WriteLine(code);
            sw.WriteLine("<UserControl>");
            sw.WriteLine("<Canvas>");
            sw.WriteLine("<Canvas.RenderTransform>");
            sw.WriteLine("<ScaleTransform ScaleX=\"1.0\" ScaleY=\"1.0\" />");
            sw.WriteLine("</Canvas.RenderTransform>");
            _flowsheet.GenXaml(sw);
            sw.WriteLine("</Canvas>");
            sw.WriteLine("</UserControl>");
            sw.WriteLine("</Page>");
        }
        /// <summary>
        /// Builds a fresh document on each call: flowsheet dimensions, the copied configuration, a
        /// ShapeCatalog of every catalogue shape (left out when there are none), then the flowsheet
        /// content.
        /// </summary>
        public XmlDocument GenXml(bool analytics = false)
        {
            XmlDocument outdoc = new XmlDocument();
            outdoc.LoadXml("<Flowsheet version=\"pid\"></Flowsheet>");
            _flowsheet.SaveDimension(outdoc);
            if (_config != null)
            {
                XmlNode con = outdoc.ImportNode(_config, true);
                outdoc.DocumentElement.AppendChild(con);
            }
            if (_shapes.Count > 0)
            {
                XmlElement cat = outdoc.CreateElement("ShapeCatalog");
                outdoc.DocumentElement.AppendChild(cat);
                foreach (Shape shape in _shapes)
                {
                    shape.GenXml(cat, analytics);
                }
            }
            _flowsheet.GenXml(outdoc.DocumentElement);
            return outdoc;
        }
        public XmlDocument GenIcon()
        {
            XmlDocument outdoc = new XmlDocument();
            outdoc.LoadXml("<IconLib></IconLib>");
            if (_shapes.Count > 0)
            {
                foreach (Shape shape in _shapes)
                {
                    shape.GenIcon(outdoc.DocumentElement);
                }
            }
            return outdoc;
        }
        /// <summary>
        /// x is unchanged and y becomes MaxY - y, so with MaxY 100, y=30 becomes 70 and y=100
        /// becomes 0. MaxY is read at call time.
        /// </summary>
        public void ConvCoord(double x, double y, out double xx, out double yy)
        {
            xx = x;
            yy = _flowsheet.MaxY - y;
        }
    }
}
