/*
 * Equipment node that, after the common NodeElement load, loads its Nozzle children and nested
 * Equipment children recursively, each under its own tree entry. GenXml writes the equipment with
 * its header, extent, position, scale, nozzles, icon and labels, then recurses into nested
 * equipment. SearchNozzle finds a nozzle by equipment tag and nozzle tag through the nesting.
 */
using System.Xml;
using System.Collections.Generic;

namespace ISOParser
{
	public class Equipment : NodeElement
	{
		List<Nozzle> _nozzles;
		List<Equipment> _equipments;

		public Equipment(Parser parser) : base(parser)
		{
			_nozzles = new List<Nozzle>();
			_equipments = new List<Equipment>();
		}

		public override void Load(XmlNode oRoot, XmlNode outnode)
		{
			base.Load(oRoot, outnode);

			XmlNodeList nodes = oRoot.SelectNodes("Nozzle");
			foreach (XmlNode node in nodes)
			{
				Nozzle nozzle = new Nozzle(_parser);
				_nozzles.Add(nozzle);

				nozzle.Load(node, _treenode);
			}

			nodes = oRoot.SelectNodes("Equipment");
			foreach (XmlNode node in nodes)
			{
				Equipment equipment = new Equipment(_parser);
				_equipments.Add(equipment);

				equipment.Load(node, _treenode);
			}
		}

		public override void GenXaml(System.IO.StreamWriter sw)
		{
			base.GenXaml(sw);

			foreach(Nozzle nozzle in _nozzles)
			{
				nozzle.GenXaml(sw);
			}

			foreach(Equipment equipment in _equipments)
			{
				equipment.GenXaml(sw);
			}
		}

		public override void GenXml(XmlNode root)
		{
			XmlElement eEquipment = AddElement("Equipment", root);
			GenXmlHeader(eEquipment);
			// false means the extent is written in coordinates converted by the parser.
			AddExtentElement(eEquipment, false);
			AddPositionElement(eEquipment);
			AddScaleElement(eEquipment);

			foreach (Nozzle nozzle in _nozzles)
			{
				nozzle.GenXml(eEquipment);
			}

			AddIcon(eEquipment, false);
			AddLabelElements(eEquipment);

			foreach (Equipment equipment in _equipments)
			{
				equipment.GenXml(eEquipment);
			}
		}

		/// <summary>
		/// Depth-first search. When this equipment's tag matches, only its own nozzles are checked
		/// and a miss returns null without visiting nested equipment.
		/// </summary>
		public Nozzle SearchNozzle(string equipname, string id)
		{
			if (TagName == equipname)
			{
				return SearchNozzle(id);
			}

			foreach (Equipment equipment in _equipments)
			{
				Nozzle nozzle = equipment.SearchNozzle(equipname, id);
				if (nozzle != null)
				{
					return nozzle;
				}
			}

			return null;
		}

		/// <summary>
		/// Matches nozzle TagName and returns the first hit, or null.
		/// </summary>
		public Nozzle SearchNozzle(string id)
		{
			foreach (Nozzle nozzle in _nozzles)
			{
				if (nozzle.TagName == id)
				{
					return nozzle;
				}
			}

			return null;
		}
	}
}
