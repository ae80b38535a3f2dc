/*
 * Holds one piping run from the input: its center lines plus the components, instruments and
 * connector symbols placed on it, kept in input order. Load reads the from and to IDs of the
 * Connection child. ResolveConnection later looks those IDs up through the flowsheet and registers
 * this segment as an outlet of the start element and an inlet of the end element. Output walks the
 * ordered element list, so center lines and components appear in the XAML and XML in their input
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace ISOParser
{
    public class PipingSegment : BaseElement
    {
        private List<NodeElement> _nodes;
        private List<CenterLine> _centerlines;
        /// <summary>
        /// Holds nodes and center lines together in document order; _nodes and _centerlines hold
        /// the same objects split by kind.
        /// </summary>
        private List<BaseElement> _elements;
        private string _fromid;
        private string _toid;
        private string _fromnode;
        private string _tonode;
        private NodeElement _fromobj;
        private NodeElement _toobj;
        public PipingSegment(Parser parser) : base(parser)
        {
            _nodes = new List<NodeElement>();
            _centerlines = new List<CenterLine>();
            _elements = new List<BaseElement>();
        }
        public override void Load(XmlNode oRoot, XmlNode outnode)
        {
            base.Load(oRoot, outnode);
            // Children are handled in order, so each placed node is checked against the latest
            // center line read before it; a second Connection child overwrites the first.
            foreach (XmlNode c in oRoot.ChildNodes)
            {
                if (c.Name == "Connection")
                {
                    _fromid = GetAttribute(c, "FromID");
                    _toid = GetAttribute(c, "ToID");
                    _fromnode = GetAttribute(c, "FromNode");
                    _tonode = GetAttribute(c, "ToNode");
                }
                else if (c.Name == "PipingComponent" || c.Name == "ProcessInstrument" || c.Name == "PipeConnectorSymbol")
                {
                    NodeElement n = new NodeElement(_parser);
                    _nodes.Add(n);
                    _elements.Add(n);
                    n.Load(c, _treenode);
                    CheckDirection(n);
                }
                else if (c.Name == "CenterLine")
                {
                    CenterLine cl = new CenterLine(_parser);
                    cl.Load(c);
                    _centerlines.Add(cl);
                    _elements.Add(cl);
                }
                else if (c.Name == "Component" && c.Attributes["ComponentClass"] != null && c.Attributes["ComponentClass"].Value == "CenterLine")
                {   // enhancement : take component in account
                    CenterLine cl = new CenterLine(_parser);
                    cl.LoadShapes(c);
                    _centerlines.Add(cl);
                    _elements.Add(cl);
                }
            }
        }
        /// <summary>
        /// Only the most recent center line is checked; with none loaded yet, nothing happens.
        /// </summary>
        private void CheckDirection(NodeElement elem)
        {
            if (_centerlines.Count == 0)
                return;
            _centerlines[_centerlines.Count - 1].CheckDirection(elem.X, elem.Y);
        }
        /// <summary>
        /// An ID with no matching node, or a node the flowsheet does not map to an element, leaves
        /// that end unresolved without error.
        /// </summary>
        public void ResolveConnection(Flowsheet sheet, XmlNode root)
        {
            // find from
            XmlNode froms = SearchNode(_fromid, root);
            if(froms != null)
            {
                _fromobj = sheet.SearchNodeElement(froms);
                if (_fromobj != null)
                {
                    _fromobj.AddConnection(false, _ID);
                }
            }
            XmlNode tos = SearchNode(_toid, root);
            if (tos != null)
            {
                _toobj = sheet.SearchNodeElement(tos);
                if (_toobj != null)
                {
                    _toobj.AddConnection(true, _ID);
                    // The end element is also checked against the last center line, as placed
                    // nodes are during Load.
                    CheckDirection(_toobj);
                }
            }
        }
        public override string Report()
        {
            string res = base.Report();
            res += "from : " + _fromid + " to : " + _toid + "\r\n";
            foreach (CenterLine cl in _centerlines)
            {
                res += cl.Report();
            }
            return res;
        }
        /// <summary>
        /// Searches only nodes placed directly in this segment.
        /// </summary>
        public NodeElement SearchNodeElement(string ID)
        {
            foreach (NodeElement n in _nodes)
            {
                if (n.ID == ID)
                {
                    return n;
                }
            }
            return null;
        }
        public override void GenXaml(StreamWriter sw)
        {
            foreach (BaseElement elem in _elements)
            {
                elem.GenXaml(sw);
            }
        }
        public override void GenXml(XmlNode root)
        {
            XmlElement elem = AddElement("PipingSegment", root);
            GenXmlHeader(elem);
            XmlElement con = AddElement("Connection", elem);
            AddAttribute(con, "fromid", _fromid);
            AddAttribute(con, "fromnode", _fromnode);
            AddAttribute(con, "toid", _toid);
            AddAttribute(con, "tonode", _tonode);
            foreach(BaseElement telem in _elements)
            {
                telem.GenXml(elem);
            }
            // Diameter is written after all child elements.
            AddDiameterElement(elem);
        }
    }
}
