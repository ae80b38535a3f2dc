/*
 * Reads one placed drawing element from the input XML and writes it back out as XAML drawing code
 * or as output XML. Load records the element's position, orientation, scale, connection points,
 * text labels, associations and an optional embedded component. It then picks a drawing: either an
 * icon found by component name in the parser's shape catalogue, or a shape built from the
 * element's own geometry. Piping segments and signal lines register themselves later through
 * AddConnection, and GenXml writes those names as the Inlet and Outlet children. Output
 * coordinates pass through the parser's ConvCoord, which flips the vertical axis.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using System.IO;

namespace ISOParser
{ 
    public class NodeElement : BaseElement
    {
        /// <summary>
        /// Position read from Location in input coordinates; it is converted only when output is
        /// written.
        /// </summary>
        protected double _xpos;
        protected double _ypos;
        /// <summary>
        /// Rotation in degrees derived from the Reference direction by GetReference; always one of
        /// 0, 90, -90 or 180.
        /// </summary>
        protected double _angle;
        /// <summary>
        /// Scale defaults to 1, so AddScaleElement writes nothing unless the input gives another
        /// value.
        /// </summary>
        protected double _scalex = 1.0;
        protected double _scaley = 1.0;
        /// <summary>
        /// Raw ConnectionPoints node kept from the input and reformatted only when output is
        /// written.
        /// </summary>
        protected XmlNode _connectionpoints;
        protected string _componentname;
        protected Icon _icon;
        /// <summary>
        /// True only when the icon came from the catalogue by component name; AddIcon then writes
        /// an IconRef, and GenXaml applies the rotation angle.
        /// </summary>
        protected bool _iconreferenced = false;
        /// <summary>
        /// Drawing of an optional embedded Component child, kept separate from the main icon.
        /// </summary>
        protected Icon _component;
        /// <summary>
        /// Set only for PipeConnectorSymbol elements and copied unchanged into the output.
        /// </summary>
        protected XmlNode _pageconnection;
        /// <summary>
        /// Names of connected lines: inlets are lines that end at this element, outlets are lines
        /// that start here.
        /// </summary>
        protected List<string> _inlets;
        protected List<string> _outlets;
        /// <summary>
        /// Raw Text nodes, parsed only when labels are written.
        /// </summary>
        protected List<XmlNode> _labels;
        protected List<Association> _associations;
        public NodeElement(Parser parser) : base(parser)
        {
            _inlets = new List<string>();
            _outlets = new List<string>();
            _labels = new List<XmlNode>();
            _associations = new List<Association>();
        }
        public string ComponentName
        {
            get { return _componentname; }
        }
        public double X
        {
            get { return _xpos; }
        }
        public double Y
        {
            get { return _ypos; }
        }
        public override void Load(XmlNode oRoot, XmlNode outnode)
        {
            // The shared load runs first; the branches below read _typename and _componentclass,
            // which this method assigns only at its very end.
            base.Load(oRoot, outnode);
            _componentname = GetAttribute(oRoot, "ComponentName");
            GetPosition(oRoot, out _xpos, out _ypos);
            GetReference(oRoot, out _angle);
            GetScale(oRoot, out _scalex, out _scaley);
            GetConnectionPoints(oRoot);
            // The catalogue is searched only for a non-empty component name; a name with no
            // catalogue entry leaves _icon null and _iconreferenced false.
            if (_componentname != "")
            {
                _icon = _parser.SearchIcon(_componentname);
                _iconreferenced = (_icon != null);
            }
            // Shape elements always build their own drawing; every other type except Label builds
            // one only when no catalogue icon was found, and Labels never do. The extents are
            // filled only when extraction succeeds.
            if (_typename == "Shape" || (_typename != "Label" && _icon == null))
            { // no icon referenced
                Icon icon = new Icon(_xpos, _ypos, _parser);
                if (icon.ExtractShape(oRoot, _componentclass))
                {
                    _icon = icon;
                    _icon.GetDimension(out _minx, out _maxx, out _miny, out _maxy);
                }
            }
            XmlNodeList labelnodes = oRoot.SelectNodes("Text");
            if (labelnodes.Count > 0)
            {
                foreach (XmlNode node in labelnodes)
                {
                    _labels.Add(node);
                }
            }
            XmlNodeList associationnodes = oRoot.SelectNodes("Association");
            if (associationnodes.Count > 0)
            {
                foreach (XmlNode n in associationnodes)
                {
                    Association a = new Association(_parser);
                    a.Load(n);
                    _associations.Add(a);
                }
            }
            // The embedded component takes its position from its own Location node, defaulting to
            // 0,0.
            XmlNode cnode = oRoot.SelectSingleNode("Component");
            if (cnode != null)
            {
                double x, y;
                GetPosition(cnode, out x, out y);
                _component = new Icon(x, y, _parser);
                _component.ExtractShape(cnode, _componentclass);
            }
            if (_typename == "PipeConnectorSymbol")
            {
                _pageconnection = oRoot.SelectSingleNode("CrossPageConnection");
            }
            // This rewrite comes last so the icon check above still sees the Label type; from here
            // on GenXml writes the element under the name Component with class PipingLabel.
            if (_typename == "Label") // labels become piping label components
            {
                _typename = "Component";
                _componentclass = "PipingLabel";
            }
        }
        /// <summary>
        /// Appends the raw input position, before coordinate conversion, with a dot as the decimal
        /// separator.
        /// </summary>
        public override string Report()
        {
            string res = base.Report();
            res += "position : " + _xpos.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + _ypos.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\r\n";
            return res;
        }
        /// <summary>
        /// Returns the catalogue or inline drawing as standalone XAML, or an empty string when
        /// there is no drawing.
        /// </summary>
        public string GetIcon()
        {
            if (_icon != null)
            {
                return _icon.GenStandAloneXaml(_parser);
            }
            return "";
        }
        public override void GenXaml(StreamWriter sw)
        {
            // Only catalogue icons are rotated; a drawing built from the element's own geometry is
            // passed angle 0.
            if (_icon != null)
            {
                _icon.GenXaml(sw, _xpos, _ypos, _iconreferenced ? _angle : 0.0, _parser);
            }
            if (_component != null)
            {
                // Offsets and angle are zero here because the component Icon was created with its
                // own position during Load.
                _component.GenXaml(sw, 0.0, 0.0, 0.0, _parser);
            }
        }
        public override void GenXml(XmlNode root)
        {
            // Children are written in a fixed order: header, extent, position, scale, inlets and
            // outlets, connection points, icon, labels, diameter, associations, then the page
            // connection.
            XmlElement elem = AddElement(_typename, root);
            GenXmlHeader(elem);
            AddExtentElement(elem, false);
            AddPositionElement(elem);
            AddScaleElement(elem);
            AddConnectionElement(elem);
            AddConnectionPoints(elem, false);
            AddIcon(elem);
            AddLabelElements(elem);
            AddDiameterElement(elem);
            foreach (Association a in _associations)
            {
                a.GenXml(elem);
            }
            if (_pageconnection != null)
            {
                // The stored node belongs to the input document, so ImportNode deep-copies it into
                // the output document; AppendChild rejects a node owned by another document.
                XmlNode pagecon = root.OwnerDocument.ImportNode(_pageconnection, true);
                elem.AppendChild(pagecon);
            }
        }
        /// <summary>
        /// Called during connection resolution: inlet true means a line ends here, false means a
        /// line starts here. Repeated names are kept, so a name added twice yields two output
        /// elements.
        /// </summary>
        public void AddConnection(bool inlet, string name)
        {
            if(inlet)
            {
                _inlets.Add(name);
            }
            else
            {
                _outlets.Add(name);
            }
        }
        /// <summary>
        /// Prefers Position/Location, falls back to a direct Location child, and otherwise yields
        /// 0,0. Parsing uses the invariant culture, so "12.5" reads the same on every locale; a
        /// Location without X or Y throws NullReferenceException, and non-numeric text throws
        /// FormatException.
        /// </summary>
        protected void GetPosition(XmlNode root, out double x, out double y)
        {
            x = y = 0.0;
            XmlNode loc = root.SelectSingleNode("Position/Location");
            if (loc == null)
            {
                loc = root.SelectSingleNode("Location");
            }
            if (loc != null)
            {
                x = double.Parse(loc.Attributes["X"].Value, CultureInfo.InvariantCulture.NumberFormat);
                y = double.Parse(loc.Attributes["Y"].Value, CultureInfo.InvariantCulture.NumberFormat);
            }
        }
        /// <summary>
        /// Maps the Reference direction vector to a rotation: X below -0.5 gives 180, Y above 0.5
        /// gives -90, Y below -0.5 gives 90, and the Y tests override the X one. Example: X=-1, Y=0
        /// gives 180; X=0, Y=1 gives -90; X=-1, Y=1 also gives -90; X=1, Y=0 stays 0.
        /// </summary>
        protected void GetReference(XmlNode root, out double angle)
        {
            angle = 0.0;
            XmlNode refe = root.SelectSingleNode("Position/Reference");
            if (refe == null)
            {
                refe = root.SelectSingleNode("Reference");
            }
            if (refe != null)
            {
                double x = double.Parse(refe.Attributes["X"].Value, CultureInfo.InvariantCulture.NumberFormat);
                double y = double.Parse(refe.Attributes["Y"].Value, CultureInfo.InvariantCulture.NumberFormat);
                if (x < -0.5)
                {
                    angle = 180;
                }
                if (y > 0.5)
                {
                    angle = -90.0;
                }
                else if (y < -0.5)
                {
                    angle = 90.0;
                }
            }
        }
        /// <summary>
        /// Without a Scale node both factors stay at 1; with one, both X and Y must be present.
        /// </summary>
        protected void GetScale(XmlNode root, out double x, out double y)
        {
            x = 1.0;
            y = 1.0;
            XmlNode scale = root.SelectSingleNode("Scale");
            if(scale != null)
            {
                x = double.Parse(scale.Attributes["X"].Value, CultureInfo.InvariantCulture.NumberFormat);
                y = double.Parse(scale.Attributes["Y"].Value, CultureInfo.InvariantCulture.NumberFormat);
            }
        }
        protected void GetConnectionPoints(XmlNode root)
        {
            _connectionpoints = root.SelectSingleNode("ConnectionPoints");
        }
        /// <summary>
        /// A catalogue icon is written only as an IconRef carrying the component name; an inline
        /// drawing is written in full, and nothing is written when there is no icon. The analytics
        /// flag reaches only inline drawings.
        /// </summary>
        protected void AddIcon(XmlNode root, bool analytics = false)
        {
            if (_iconreferenced)
            {
                XmlElement elem = AddElement("IconRef", root);
                AddAttribute(elem, "name", _componentname);
            }
            else if (_icon != null)
            {
                _icon.GenXml(root, analytics);
            }
        }
        protected void AddPositionElement(XmlNode root)
        {
            XmlElement elem = AddElement("Position", root);
            double xx, yy;
            // Example: with a flowsheet MaxY of 100, input point (20, 30) is written as x=20,
            // y=70.
            _parser.ConvCoord(_xpos, _ypos, out xx, out yy);
            AddAttribute(elem, "x", xx.ToString(CultureInfo.InvariantCulture.NumberFormat));
            AddAttribute(elem, "y", yy.ToString(CultureInfo.InvariantCulture.NumberFormat));
            // The angle attribute is left out when it is zero.
            if (_angle != 0.0)
            {
                AddAttribute(elem, "angle", _angle.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
        }
        protected void AddScaleElement(XmlNode root)
        {
            if (_scalex != 1.0 || _scaley != 1.0)
            {
                XmlElement elem = AddElement("Scale", root);
                AddAttribute(elem, "x", _scalex.ToString(CultureInfo.InvariantCulture.NumberFormat));
                AddAttribute(elem, "y", _scaley.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
        }
        protected void AddConnectionElement(XmlNode root)
        {
            foreach (string s in _inlets)
            {
                XmlElement elem = AddElement("Inlet", root);
                AddAttribute(elem, "name", s);
            }
            foreach (string s in _outlets)
            {
                XmlElement elem = AddElement("Outlet", root);
                AddAttribute(elem, "name", s);
            }
        }
        /// <summary>
        /// noCoordConversion true keeps node coordinates exactly as given in the input, as
        /// catalogue shapes need; false flips them like the element position. Nothing is written
        /// when the input had no ConnectionPoints node.
        /// </summary>
        protected void AddConnectionPoints(XmlNode root, bool noCoordConversion)
        {
            if (_connectionpoints == null)
                return;
            XmlElement conpoints = AddElement("ConnectionPoints", root);
            if (_connectionpoints.Attributes["FlowIn"] != null)
            {
                AddAttribute(conpoints, "FlowIn", _connectionpoints.Attributes["FlowIn"].Value);
            }
            if (_connectionpoints.Attributes["FlowOut"] != null)
            {
                AddAttribute(conpoints, "FlowOut", _connectionpoints.Attributes["FlowOut"].Value);
            }
            // Each Node child takes its own angle from its Reference and its position from its
            // Location, both 0 when absent.
            XmlNodeList nodes = _connectionpoints.SelectNodes("Node");
            foreach (XmlNode nd in nodes)
            {
                double cx, cy, ca;
                GetReference(nd, out ca);
                GetPosition(nd, out cx, out cy);
                double x, y;
                if (noCoordConversion)
                {
                    x = cx;
                    y = cy;
                }
                else
                {
                    _parser.ConvCoord(cx, cy, out x, out y);
                }
                XmlElement n = AddElement("Node", conpoints);
                AddAttribute(n, "x", x.ToString(CultureInfo.InvariantCulture.NumberFormat));
                AddAttribute(n, "y", y.ToString(CultureInfo.InvariantCulture.NumberFormat));
                AddAttribute(n, "angle", ca.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
        }
        protected void AddLabelElements(XmlNode root)
        {
            foreach (XmlNode label in _labels)
            {
                // Width must be present and numeric; a label with negative width is skipped
                // entirely.
                if (double.Parse(label.Attributes["Width"].Value, CultureInfo.InvariantCulture.NumberFormat) < 0.0) // drop negative width labels 
                    continue;
                XmlElement elem = AddElement("Label", root);
                double cx, cy;
                GetPosition(label, out cx, out cy);
                double x, y;
                _parser.ConvCoord(cx, cy, out x, out y);
                AddAttribute(elem, "x", x.ToString(CultureInfo.InvariantCulture.NumberFormat));
                AddAttribute(elem, "y", y.ToString(CultureInfo.InvariantCulture.NumberFormat));
                AddAttribute(elem, "width", label.Attributes["Width"].Value);
                AddAttribute(elem, "height", label.Attributes["Height"].Value);
                // Optional text attributes are copied verbatim, only when present.
                if (label.Attributes["TextAngle"] != null)
                {
                    AddAttribute(elem, "angle", label.Attributes["TextAngle"].Value);
                }
                if (label.Attributes["SlantAngle"] != null)
                {
                    AddAttribute(elem, "slant", label.Attributes["SlantAngle"].Value);
                }
                if (label.Attributes["Justification"] != null)
                {
                    AddAttribute(elem, "justification", label.Attributes["Justification"].Value);
                }
                // A single String attribute becomes a text attribute; otherwise each String child
                // becomes a String element, and each such child must carry a Value attribute.
                if (label.Attributes["String"] != null)
                {
                    AddAttribute(elem, "text", label.Attributes["String"].Value);
                }
                else
                {
                    XmlNodeList strnodes = label.SelectNodes("String");
                    foreach (XmlNode s in strnodes)
                    {
                        XmlElement elem2 = AddElement("String", elem);
                        AddAttribute(elem2, "value", s.Attributes["Value"].Value);
                    }
                }
            }
        }
    }
}
