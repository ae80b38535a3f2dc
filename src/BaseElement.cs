/*
 * Base type for every parsed model element. Load reads the common identity attributes and the
 * PersistentID, Extent and NominalDiameter children. When an output tree node is given, Load also
 * appends a "Node" entry for the element and keeps it so subclasses can attach their children
 * beneath it. The protected helpers build output XML in the target node's own document and convert
 * coordinates through the shared parser. SearchNode resolves a reference string to a source node,
 * choosing the lookup strategy from the string's prefix.
 */
using System;
using System.Windows;
using System.IO;
using System.Xml;
using System.Globalization;

namespace ISOParser
{
	public class BaseElement
	{
		protected Parser _parser;
		protected string _ID;
		protected string _tagName;
		protected string _typename;
		protected string _componentclass;
		protected string _identifier;
		protected string _diameter;
		/// <summary>
		/// _xmlnode is the source node passed to Load; _treenode is the output tree entry, which
		/// stays null when Load gets no output node.
		/// </summary>
		protected XmlNode _xmlnode;
		protected XmlElement _treenode;

		/// <summary>
		/// The extent stays at 0,0,0,0 when the source has no Extent/Min child.
		/// </summary>
		protected double _minx;
		protected double _miny;
		protected double _maxx;
		protected double _maxy;

		public BaseElement(Parser parser)
		{
			_parser = parser;
		}

		public string ID { get { return _ID; } }
		public string TagName { get { return _tagName; } }

		/// <summary>
		/// The source node must carry an ID attribute; TagName and ComponentClass are optional and
		/// default to "".
		/// </summary>
		public virtual void Load(XmlNode oRoot, XmlNode outnode)
		{
			_xmlnode = oRoot;
			_ID = oRoot.Attributes["ID"].Value;
			_tagName = "";
			if (oRoot.Attributes["TagName"] != null)
			{
				_tagName = oRoot.Attributes["TagName"].Value;
			}
			_componentclass = "";
			if (oRoot.Attributes["ComponentClass"] != null)
			{
				_componentclass = oRoot.Attributes["ComponentClass"].Value;
			}
			_typename = oRoot.Name;

			if (outnode != null)
			{
				// add a node describing this element to the output tree
				XmlElement element = AddElement("Node", outnode);
				// The display name falls back to the component class when there is no tag. For
				// example, ID "E1" with class "Pump" gives "E1 (Pump)", and with tag "P-101" it
				// gives "E1 (P-101)".
				if (_tagName == "")
				{
					AddAttribute(element, "Name", _ID + " (" + _componentclass + ")");
				}
				else
				{
					AddAttribute(element, "Name", _ID + " (" + _tagName + ")");
				}
				AddAttribute(element, "ID", _ID);
				AddAttribute(element, "class", _typename);

				_treenode = element;
			}

			// These reads happen whether or not an output node was given, so the data used for XML
			// generation does not depend on the tree.
			GetPersistentID(oRoot);
			GetExtent(oRoot);
			GetNominalDiameter(oRoot);
		}

		public virtual string Report()
		{
			string report;

			// _identifier is null when no PersistentID was found, and concatenating null yields an
			// empty "id : " line.
			report = "type : " + _typename + "\r\n" +
					"class : "+_componentclass+"\r\n" +
					"id : " + _identifier+"\r\n";

			return report;
		}

		public virtual void GenXaml(StreamWriter sw)
		{
		}

		public virtual void GenXml(XmlNode root)
		{
		}

		protected void GenXmlHeader(XmlNode root)
		{
			AddAttribute(root, "ID", _ID);
			AddAttribute(root, "Identifier", _identifier);
			AddAttribute(root, "Tag", _tagName);
			AddAttribute(root, "ComponentClass", _componentclass);
		}

		/// <summary>
		/// With noCoordConversion false, both corners go through the parser's ConvCoord. With it
		/// true, the raw source values are written. Numbers use the invariant culture so the
		/// decimal separator is always ".".
		/// </summary>
		protected void AddExtentElement(XmlNode root, bool noCoordConversion)
		{
			XmlElement element = AddElement("Extent", root);

			double x, y;
			if (noCoordConversion)
			{
				x = _minx;
				y = _miny;
			}
			else
			{
				_parser.ConvCoord(_minx, _miny, out x, out y);
			}

			AddAttribute(element, "minx", x.ToString(CultureInfo.InvariantCulture.NumberFormat));
			AddAttribute(element, "miny", y.ToString(CultureInfo.InvariantCulture.NumberFormat));

			if (noCoordConversion)
			{
				x = _maxx;
				y = _maxy;
			}
			else
			{
				_parser.ConvCoord(_maxx, _maxy, out x, out y);
			}

			AddAttribute(element, "maxx", x.ToString(CultureInfo.InvariantCulture.NumberFormat));
			AddAttribute(element, "maxy", y.ToString(CultureInfo.InvariantCulture.NumberFormat));
		}

		/// <summary>
		/// The element is written only when GetNominalDiameter found a NominalDiameter child.
		/// </summary>
		protected void AddDiameterElement(XmlNode root)
		{
			if (_diameter != null)
			{
				XmlElement element = AddElement("NominalDiameter", root);
				AddAttribute(element, "diameter", _diameter);
			}
		}

		protected void GetPersistentID(XmlNode root)
		{
			XmlNode node = root.SelectSingleNode("PersistentID");
			if (node != null)
			{
				_identifier = node.Attributes["Identifier"].Value;
			}
		}

		protected void GetExtent(XmlNode root)
		{
			// Extent/Max is assumed present whenever Extent/Min is.
			XmlNode node = root.SelectSingleNode("Extent/Min");

			if (node != null)
			{
				_minx = double.Parse(node.Attributes["X"].Value, CultureInfo.InvariantCulture.NumberFormat);
				_miny = double.Parse(node.Attributes["Y"].Value, CultureInfo.InvariantCulture.NumberFormat);

				node = root.SelectSingleNode("Extent/Max");
				_maxx = double.Parse(node.Attributes["X"].Value, CultureInfo.InvariantCulture.NumberFormat);
				_maxy = double.Parse(node.Attributes["Y"].Value, CultureInfo.InvariantCulture.NumberFormat);
			}
		}

		protected void GetNominalDiameter(XmlNode root)
		{
			XmlNode node = root.SelectSingleNode("NominalDiameter");

			if (node != null)
			{
				// Joins the value and the unit with a space, for example Value "50" and Units "mm"
				// give "50 mm".
				_diameter = node.Attributes["Value"].Value + " " + node.Attributes["Units"].Value;
			}
		}

		/// <summary>
		/// Returns null for null or empty ids. "XMP_" ids are matched against PipingComponent or
		/// PropertyBreak IDs, and "P_" ids against PersistentID identifiers. Any other id is tried,
		/// in order, as a ProcessInstrument tag, the tag of a direct child of root, an
		/// equipment-nozzle pair, and any tagged element that is not a PipingNetwork element. Every
		/// miss ends at a document-wide PersistentID search.
		/// </summary>
		protected XmlNode SearchNode(string id, XmlNode root)
		{
			XmlNode node;

			if (string.IsNullOrEmpty(id))
			{
				return null;
			}

			if (id.StartsWith("XMP_"))
			{
				// search by PipingComponent id
				node = root.SelectSingleNode("//PipingComponent[@ID='" + id + "'] | //PropertyBreak[@ID='" + id + "']");
				if (node != null)
				{
					return node;
				}
			}
			else if (id.StartsWith("P_"))
			{
				// search by persistentid
				node = root.SelectSingleNode("//PersistentID[@Identifier='" + id + "']");
				if (node != null)
				{
					return node;
				}
			}
			else
			{
				node = root.SelectSingleNode("//ProcessInstrument[@TagName='" + id + "']");
				if (node != null)
				{
					return node;
				}
				// "*" here is relative to root, so only direct children of root are matched.
				node = root.SelectSingleNode("*[@TagName='" + id + "']");
				if (node != null)
				{
					return node;
				}

				// this is a nozzle from component
				int pos = id.LastIndexOf('-');
				if (pos > 0)
				{
					string equipment = id.Substring(0, pos);
					string nozzle = id.Substring(pos + 1);
					node = root.SelectSingleNode("//*[@TagName='" + equipment + "']");
					if (node != null)
					{
						XmlNode node2 = node.SelectSingleNode("Nozzle[@TagName='" + nozzle + "']");
						if (node2 != null)
						{
							return node2;
						}
					}
				}

				XmlNodeList nodes = root.SelectNodes("//*[@TagName='" + id + "']");
				foreach (XmlNode node2 in nodes)
				{
					// Elements named PipingNetwork* that carry the same tag are skipped, so the
					// first other element with that tag in document order wins.
					if (node2.Name.StartsWith("PipingNetwork"))
					{
						continue;
					}
					return node2;
				}
			}

			// Reached by every branch that failed. For "P_" ids this repeats the same query and
			// returns null.
			node = root.SelectSingleNode("//PersistentID[@Identifier='" + id + "']");
			if (node != null)
			{
				return node;
			}

			return null;
		}

		/// <summary>
		/// The new element is created in root's owner document and appended as its last child. An
		/// XmlDocument's OwnerDocument is null, so root must be a node inside a document.
		/// </summary>
		protected XmlElement AddElement(string name, XmlNode root)
		{
			XmlElement element;

			element = root.OwnerDocument.CreateElement(name);
			root.AppendChild(element);

			return element;
		}

		protected void AddAttribute(XmlNode node, string name, string value)
		{
			XmlAttribute attrib;

			attrib = node.OwnerDocument.CreateAttribute(name);
			attrib.Value = value;
			node.Attributes.Append(attrib);
		}

		/// <summary>
		/// Returns "" instead of failing when the attribute is absent.
		/// </summary>
		protected string GetAttribute(XmlNode node, string attribname)
		{
			if (node.Attributes[attribname] == null)
			{
				return "";
			}

			return node.Attributes[attribname].Value;
		}
	}
}
