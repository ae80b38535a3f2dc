/*
 * Loads a drawing's name, title and revision, then loads its Component children followed by its
 * Label children as NodeElements. When a tree is built, those elements go under a "Drawing(name)"
 * tree entry. GenXml writes a Drawing element and lets each loaded element write itself inside it.
 */
using System.Xml;
using System.Collections.Generic;

namespace ISOParser
{
	public class Drawing : BaseElement
	{
		List<NodeElement> _nodes;

		string _name;
		string _title;
		string _revision;

		public Drawing(Parser parser) : base(parser)
		{
			_nodes = new List<NodeElement>();
		}

		/// <summary>
		/// Does not call base.Load, so ID, extent and persistent identifier stay unset. Without an
		/// output node, _treenode is null and the children get no tree entries.
		/// </summary>
		public override void Load(XmlNode root, XmlNode outnode)
		{
			_name = GetAttribute(root, "Name");
			_title = GetAttribute(root, "Title");
			_revision = GetAttribute(root, "Revision");

			if (outnode != null)
			{
				XmlElement element = AddElement("Node", outnode);
				AddAttribute(element, "Name", "Drawing(" + GetAttribute(root, "Name") + ")");

				_treenode = element;
			}

			XmlNodeList elements = root.SelectNodes("Component");
			foreach (XmlNode node in elements)
			{
				NodeElement el = new NodeElement(_parser);
				_nodes.Add(el);

				el.Load(node, _treenode);
			}

			elements = root.SelectNodes("Label");
			foreach (XmlNode node in elements)
			{
				NodeElement el = new NodeElement(_parser);
				_nodes.Add(el);

				el.Load(node, _treenode);
			}
		}

		/// <summary>
		/// Linear scan by ID that returns the first match, or null.
		/// </summary>
		public NodeElement SearchNode(string id)
		{
			foreach (NodeElement nodeEl in _nodes)
			{
				if (nodeEl.ID == id)
				{
					return nodeEl;
				}
			}

			return null;
		}

		public override void GenXml(XmlNode root)
		{
			XmlElement drawingel = AddElement("Drawing", root);
			AddAttribute(drawingel, "Name", _name);
			AddAttribute(drawingel, "Revision", _revision);
			AddAttribute(drawingel, "Title", _title);

			foreach (NodeElement nodeEl in _nodes)
			{
				nodeEl.GenXml(drawingel);
			}
		}
	}
}
