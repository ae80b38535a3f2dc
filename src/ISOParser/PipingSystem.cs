/*
 * Groups the piping segments and property breaks found directly under a piping system node. Load
 * creates one PipingSegment per PipingNetworkSegment child and one NodeElement per PropertyBreak
 * child, ignoring other children. ResolveConnection forwards to each segment; property breaks take
 * no part in it. XAML output draws only the segments, while XML output writes the segments first
 * and the property breaks after them.
 */
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace ISOParser
{
    public class PipingSystem : BaseElement
    {
        private List<PipingSegment> _pipingsegments;
        private List<NodeElement> _propertybreaks;
        public PipingSystem(Parser parser) : base(parser)
        {
            _pipingsegments = new List<PipingSegment>();
            _propertybreaks = new List<NodeElement>();
        }
        public override void Load(XmlNode oRoot, XmlNode outnode)
        {
            base.Load(oRoot, outnode);
            // Enumerating an XmlNode walks its direct children in document order.
            foreach (XmlNode c in oRoot)
            {
                if (c.Name == "PipingNetworkSegment")
                {
                    PipingSegment ps = new PipingSegment(_parser);
                    _pipingsegments.Add(ps);
                    ps.Load(c, _treenode);
                }
                else if (c.Name == "PropertyBreak")
                {
                    NodeElement n = new NodeElement(_parser);
                    _propertybreaks.Add(n);
                    n.Load(c, _treenode);
                }
            }
        }
        public void ResolveConnection(Flowsheet sheet, XmlNode root)
        {
            foreach (PipingSegment segment in _pipingsegments)
            {
                segment.ResolveConnection(sheet, root);
            }
        }
        /// <summary>
        /// Both searches are linear and return the first match by ID, or null.
        /// </summary>
        public PipingSegment SearchSegment(string ID)
        {
            foreach (PipingSegment n in _pipingsegments)
            {
                if (n.ID == ID)
                {
                    return n;
                }
            }
            return null;
        }
        public NodeElement SearchPropertyBreak(string ID)
        {
            foreach (NodeElement n in _propertybreaks)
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
            foreach (PipingSegment segment in _pipingsegments)
            {
                segment.GenXaml(sw);
            }
        }
        public override void GenXml(XmlNode root)
        {
            XmlElement elem = AddElement("PipingSystem", root);
            GenXmlHeader(elem);
            foreach (PipingSegment ps in _pipingsegments)
            {
                ps.GenXml(elem);
            }
            foreach (NodeElement pb in _propertybreaks)
            {
                pb.GenXml(elem);
            }
        }
    }
}
