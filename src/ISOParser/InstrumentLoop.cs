/*
 * Instrument loop node that, besides the common node data its base loads and writes, turns each
 * SignalLine child into a SignalLine object at load time and writes them back after its header and
 * associations.
 */
using System.Collections.Generic;
using System.Xml;

namespace ISOParser
{
    public class InstrumentLoop : NodeElement
    {
        private List<SignalLine> _signallines;
        public InstrumentLoop(Parser parser) : base(parser)
        {
            _signallines = new List<SignalLine>();
        }
        /// <summary>
        /// Load the specific node
        /// </summary>
        public override void Load(XmlNode oRoot, XmlNode outnode)
        {
            base.Load(oRoot, outnode);
            // Only direct children named SignalLine are taken, each loaded under _treenode and
            // kept in document order for GenXml.
            foreach (XmlNode oNode in oRoot)
            {
                if (oNode.Name == "SignalLine")
                {
                    SignalLine line = new SignalLine(_parser);
                    _signallines.Add(line);
                    line.Load(oNode, _treenode);
                }
            }
        }

        /// <summary>
        /// Generate Xml code
        /// </summary>
        public override void GenXml(XmlNode root)
        {
            XmlElement oEl = AddElement("InstrumentLoop", root);
            GenXmlHeader(oEl);
            foreach (Association assoc in _associations)
                assoc.GenXml(oEl);
            // Signal lines are written last, after the header and every association.
            foreach (SignalLine sl in _signallines)
                sl.GenXml(oEl);
        }
    }
}
