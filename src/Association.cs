/*
 * Reads an association's Type, optional TagName and ItemID from a source node, then writes them
 * under an output node as an Association element with Type, Tag and ItemID attributes.
 */
using System;
using System.Xml;

namespace ISOParser
{
	public class Association : BaseElement
	{
		string _type;
		/// <summary>
		/// Default to empty strings so GenXml always writes Tag and ItemID, even when the source
		/// omits them.
		/// </summary>
		string _tag = "";
		string _id = "";

		public Association(Parser parser) : base(parser)
		{
		}

		public void Load(XmlNode node)
		{
			_type = node.Attributes["Type"].Value;
			if (node.Attributes["TagName"] != null)
			{
				_tag = node.Attributes["TagName"].Value;
			}
			if (node.Attributes["ItemID"] != null)
			{
				_id = node.Attributes["ItemID"].Value;
			}
		}

		public override void GenXml(XmlNode root)
		{
			XmlElement association = AddElement("Association", root);
			AddAttribute(association, "Type", _type);
			AddAttribute(association, "Tag", _tag);
			AddAttribute(association, "ItemID", _id);
		}
	}
}
