/*
 * Writes a nozzle as a Nozzle element with header, converted position, inlets and outlets,
 * connection points, icon and labels, leaving out the extent, scale, diameter and associations
 * that NodeElement writes.
 */
using System.Xml;

namespace ISOParser
{
    public class Nozzle : NodeElement
    {
        public Nozzle(Parser parser) : base(parser)
        {
        }
        public override void GenXml(XmlNode root)
        {
            XmlElement elem = AddElement("Nozzle", root);
            GenXmlHeader(elem);
            AddPositionElement(elem);
            AddConnectionElement(elem);
            AddConnectionPoints(elem, false);
            AddIcon(elem);
            AddLabelElements(elem);
        }
    }
}
