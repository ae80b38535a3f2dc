/*
 * Represents one signal line: its center lines, an optional component and an optional association,
 * plus the from and to IDs of its Connection child. ResolveConnection registers the line as an
 * outlet of the start element and an inlet of the end element through the flowsheet's lookup.
 * Unlike piping segments, it makes no direction check. XAML output draws the center lines and then
 * the component; XML output adds the association last.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace ISOParser
{
    public class SignalLine : BaseElement
    {
        private string _fromid;
        private string _toid;
        private NodeElement _fromobj;
        private NodeElement _toobj;
        private List<CenterLine> _centerlines;
        private NodeElement _component;
        private Association _association;
        public SignalLine(Parser parser) : base(parser)
        {
            _centerlines = new List<CenterLine>();
        }
        public override void Load(XmlNode oRoot, XmlNode outnode)
        {
            base.Load(oRoot, outnode);
            // Center lines accumulate, but a repeated Connection, Component or Association child
            // overwrites the earlier one, so only the last of each is kept.
            foreach (XmlNode c in oRoot.ChildNodes)
            {
                if (c.Name == "Connection")
                {
                    _fromid = GetAttribute(c, "FromID");
                    _toid = GetAttribute(c, "ToID");
                }
                else if (c.Name == "CenterLine")
                {
                    CenterLine cl = new CenterLine(_parser);
                    cl.Load(c);
                    _centerlines.Add(cl);
                }
                else if (c.Name == "Component")
                {
                    _component = new NodeElement(_parser);
                    // The component is loaded with no output node.
                    _component.Load(c, null);
                }
                else if (c.Name == "Association")
                {
                    Association a = new Association(_parser);
                    a.Load(c);
                    _association = a;
                }
            }
        }
        /// <summary>
        /// An end whose ID finds no node, or whose node maps to no element, is skipped without
        /// error.
        /// </summary>
        public void ResolveConnection(Flowsheet sheet, XmlNode root)
        {
            // find from
            XmlNode froms = SearchNode(_fromid, root);
            if (froms != null)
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
                }
            }
        }
        public override string Report()
        {
            string res = base.Report();
            res += "from : " + _fromid + " to : " + _toid + "\r\n";
            foreach(CenterLine cl in _centerlines)
            {
                res += cl.Report();
            }
            if(_component != null)
            {
                res += _component.Report();
            }
            return res;
        }
        public override void GenXaml(StreamWriter sw)
        {
            foreach(CenterLine cl in _centerlines)
            {
                cl.GenXaml(sw);
            }
            if (_component != null)
            {
                _component.GenXaml(sw);
            }
        }
        public override void GenXml(XmlNode root)
        {
            XmlElement elem = AddElement("SignalLine", root);
            GenXmlHeader(elem);
            // Unlike a piping segment's connection, this one carries only the two IDs, with no
            // node names.
            XmlElement con = AddElement("Connection", elem);
            AddAttribute(con, "fromid", _fromid);
            AddAttribute(con, "toid", _toid);
            foreach(CenterLine cl in _centerlines)
            {
                cl.GenXml(elem);
            }
            if (_component != null)
            {
                _component.GenXml(elem);
            }
            if(_association != null)
            {
                _association.GenXml(elem);
            }
        }
    }
}
