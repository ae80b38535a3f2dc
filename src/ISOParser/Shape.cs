/*
 * Represents one ShapeCatalogue entry: loaded like any node element, it exposes its drawing for
 * lookup by component name and writes it into the flowsheet's shape catalog or into an icon
 * library.
 */
using System.Xml;

namespace ISOParser
{
    public class Shape : NodeElement
    {
        public Shape(Parser parser) : base(parser)
        {

        }
        public Icon Icon
        {
            get { return _icon; }
        }
        public void GenXml(XmlNode root, bool analytics)
        {
            XmlElement elem = AddElement(_typename, root);
            AddAttribute(elem, "ID", _ID);
            AddAttribute(elem, "ComponentName", _componentname);
            AddAttribute(elem, "ComponentClass", _componentclass);
            AddExtentElement(elem, true);
            AddConnectionPoints(elem, true);
            AddIcon(elem, analytics);
        }
        /// <summary>
        /// _icon must be set; it is regenerated at 2.5 before writing, and the node just appended
        /// is named after the component.
        /// </summary>
        public void GenIcon(XmlNode root)
        {
            _icon.Regenerate(2.5);
            AddIcon(root);
            XmlNode icon = root.LastChild;
            AddAttribute(icon, "name", _componentname);
        }
    }
}
