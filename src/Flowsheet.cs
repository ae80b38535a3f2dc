/*
 * Root of the loaded model. Load reads the overall extent and then sorts each child of the source
 * root by element name into drawings, piping systems, top-level node elements, signal lines and
 * instrument loops, ignoring other names. Connections are resolved only after every child is
 * loaded, piping systems before signal lines. Report and SearchNodeElement map a source node back
 * to the loaded object through system, segment, equipment or drawing lookups. GenXml and GenXaml
 * write the collections in a fixed order.
 */
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Xml;
using System.Globalization;

namespace ISOParser
{
	public class Flowsheet : BaseElement
	{
		List<Drawing> _drawings;

		List<PipingSystem> _pipingsystems;
		List<NodeElement> _nodes;
		List<SignalLine> _signallines;
		List<InstrumentLoop> _instrumentloops;

		public Flowsheet(Parser parser) : base(parser)
		{
			_drawings = new List<Drawing>();

			_pipingsystems = new List<PipingSystem>();
			_nodes = new List<NodeElement>();
			_signallines = new List<SignalLine>();
			_instrumentloops = new List<InstrumentLoop>();
		}

		/// <summary>
		/// Taken from the root's Extent, and 0 when there is none.
		/// </summary>
		public double MaxY { get { return _maxy; } }

		public override void Load(XmlNode oRoot, XmlNode outnode)
		{
			// base.Load is not called, so the flowsheet itself has no ID or tree entry. Only its
			// extent is read.
			GetExtent(oRoot);

			foreach (XmlNode node in oRoot.ChildNodes)
			{
				if (node.Name == "Drawing")
				{
					Drawing drawing = new Drawing(_parser);
					this._drawings.Add(drawing);
					drawing.Load(node, outnode);
					continue;
				}

				if (node.Name == "PipingNetworkSystem")
				{
					PipingSystem system = new PipingSystem(_parser);
					_pipingsystems.Add(system);
					system.Load(node, outnode);
					continue;
				}

				if (node.Name == "Equipment")
				{
					Equipment element = new Equipment(_parser);
					_nodes.Add(element);
					element.Load(node, outnode);
					continue;
				}

				if (node.Name == "InstrumentComponent")
				{
					NodeElement element = new InstrumentComponent(_parser);
					_nodes.Add(element);
					element.Load(node, outnode);
					continue;
				}

				if (node.Name == "ProcessInstrument")
				{
					NodeElement element = new NodeElement(_parser);
					_nodes.Add(element);
					element.Load(node, outnode);
					continue;
				}

				if (node.Name == "SignalLine")
				{
					SignalLine element = new SignalLine(_parser);
					_signallines.Add(element);
					element.Load(node, outnode);
					continue;
				}

				if (node.Name == "InstrumentLoop")
				{
					InstrumentLoop element = new InstrumentLoop(_parser);
					_instrumentloops.Add(element);
					element.Load(node, outnode);
					continue;
				}
			}

			// Runs after the loop, because connections can point to any element loaded above,
			// including ones that appear later in the source.
			ResolveConnection(oRoot);
		}

		void ResolveConnection(XmlNode root)
		{
			foreach (PipingSystem system in _pipingsystems)
			{
				system.ResolveConnection(this, root);
			}

			// we need resolve connection here because signals may link to
			// nodes on drawing etc.
			foreach (SignalLine signal in _signallines)
			{
				signal.ResolveConnection(this, root);
			}
		}

		/// <summary>
		/// code receives the element's icon for equipment, instrument and piping-component hits,
		/// and stays "" otherwise. A type that is not matched, or an ID that is not found, returns
		/// "".
		/// </summary>
		public string Report(XmlNode node, string ID, string typename, out string code)
		{
			code = "";
			if (typename == "PipingSystem")
			{
				PipingSystem system = SearchPipingSystem(ID);
				if (system != null)
				{
					return system.Report();
				}
			}
			else if (typename == "Equipment" || typename == "InstrumentComponent")
			{
				foreach (NodeElement element in _nodes)
				{
					if (element.ID == ID)
					{
						code = element.GetIcon();
						return element.Report();
					}
				}
			}
			else if (typename == "PipingSegment")
			{
				PipingSegment segment = SearchPipingSegment(node, ID);
				if (segment != null)
				{
					return segment.Report();
				}
			}
			else if (typename == "PipingComponent" || typename == "ProcessInstrument" ||
					typename == "PipeConnectorSymbol")
			{
				// A component directly under PlantModel or the document root is top-level, so it
				// is looked up in _nodes through the Equipment branch.
				XmlNode parent = node.ParentNode;
				if (parent.Name == "PlantModel" || parent == node.OwnerDocument.DocumentElement)
				{
					return Report(node, ID, "Equipment", out code);
				}
				// Otherwise the parent is taken as the segment. SearchPipingSegment then reads the
				// system ID from the segment's own parent.
				string segid = parent.Attributes["ID"].Value;
				PipingSegment segment = SearchPipingSegment(parent, segid);
				if (segment != null)
				{
					NodeElement nodeElement = segment.SearchNodeElement(ID);
					if (nodeElement != null)
					{
						code = nodeElement.GetIcon();
						return nodeElement.Report();
					}
				}
			}
			else if (typename == "SignalLine")
			{
				foreach (SignalLine signal in _signallines)
				{
					if (signal.ID == ID)
						return signal.Report();
				}
			}

			return "";
		}

		PipingSystem SearchPipingSystem(string ID)
		{
			foreach (PipingSystem system in _pipingsystems)
			{
				if (system.ID == ID)
				{
					return system;
				}
			}

			return null;
		}

		PipingSegment SearchPipingSegment(XmlNode node, string ID)
		{
			// node must be the segment node, since the system ID comes from its parent.
			string systemid = node.ParentNode.Attributes["ID"].Value;

			PipingSystem system = SearchPipingSystem(systemid);
			if (system != null)
			{
				return system.SearchSegment(ID);
			}

			return null;
		}

		public void GenXaml(StreamWriter sw)
		{
			foreach (NodeElement element in _nodes)
			{
				element.GenXaml(sw);
			}

			foreach (PipingSystem element in _pipingsystems)
			{
				element.GenXaml(sw);
			}

			foreach (SignalLine element in _signallines)
			{
				element.GenXaml(sw);
			}
		}

		/// <summary>
		/// Writes the raw, unconverted extent. doc must already have a document element to append
		/// to.
		/// </summary>
		public void SaveDimension(XmlDocument doc)
		{
			XmlElement dimension = doc.CreateElement("Dimension");

			AddAttribute(dimension, "minx", _minx.ToString(CultureInfo.InvariantCulture.NumberFormat));
			AddAttribute(dimension, "miny", _miny.ToString(CultureInfo.InvariantCulture.NumberFormat));
			AddAttribute(dimension, "maxx", _maxx.ToString(CultureInfo.InvariantCulture.NumberFormat));
			AddAttribute(dimension, "maxy", _maxy.ToString(CultureInfo.InvariantCulture.NumberFormat));

			doc.DocumentElement.AppendChild(dimension);
		}

		/// <summary>
		/// Order of output: drawings, top-level nodes, piping systems, signal lines, instrument
		/// loops. GenXaml skips drawings and loops.
		/// </summary>
		public void GenXml(XmlNode root)
		{
			foreach (Drawing d in _drawings)
			{
				d.GenXml(root);
			}

			foreach (NodeElement element in _nodes)
			{
				element.GenXml(root);
			}

			foreach (PipingSystem element in _pipingsystems)
			{
				element.GenXml(root);
			}

			foreach (SignalLine element in _signallines)
			{
				element.GenXml(root);
			}

			foreach (InstrumentLoop element in _instrumentloops)
			{
				element.GenXml(root);
			}
		}

		/// <summary>
		/// A PersistentID is first replaced by its owner. Nozzles are found through their parent
		/// equipment's tag. Piping components not directly under PlantModel are found through
		/// parent segment ID and grandparent system tag. Property breaks are found through the
		/// parent system's tag, and drawing components through the drawings. Instruments are found
		/// by tag among the top-level nodes. Anything else returns null.
		/// </summary>
		public NodeElement SearchNodeElement(XmlNode node)
		{
			if (node.Name == "PersistentID")
			{
				node = node.ParentNode;
			}

			XmlNode parent = node.ParentNode;

			if (node.Name == "Nozzle")
			{
				string equipname = parent.Attributes["TagName"].Value;
				string nozzleid = node.Attributes["TagName"].Value;
				return SearchNozzle(equipname, nozzleid);
			}

			// A ProcessInstrument directly under PlantModel skips this branch and is matched by
			// tag further down.
			if (parent.Name != "PlantModel")
			{
				if (node.Name == "PipingComponent" || node.Name == "ProcessInstrument" || node.Name == "PipeConnectorSymbol")
				{
					string id = node.Attributes["ID"].Value;
					string parentid = parent.Attributes["ID"].Value;
					string syspar = parent.ParentNode.Attributes["TagName"].Value;
					return SearchPipingComponent(syspar, parentid, id);
				}
			}

			if (node.Name == "PropertyBreak")
			{
				string id = node.Attributes["ID"].Value;
				string syspar = parent.Attributes["TagName"].Value;
				return SearchPipingComponent(syspar, null, id);
			}

			if (node.Name == "Component")
			{
				string id = node.Attributes["ID"].Value;
				if (parent.Name == "Drawing")
				{
					return SearchDrawing(id);
				}
			}

			if (node.Name == "InstrumentComponent")
			{
				string tagname = node.Attributes["TagName"].Value;
				// A null nozzle id makes SearchNozzle match the top-level element's own tag.
				return SearchNozzle(tagname, null);
			}

			if (node.Name == "ProcessInstrument")
			{
				string tagname = node.Attributes["TagName"].Value;
				return SearchNozzle(tagname, null);
			}

			return null;
		}

		NodeElement SearchDrawing(string id)
		{
			foreach (Drawing drawing in _drawings)
			{
				NodeElement nodeEl = drawing.SearchNode(id);
				if (nodeEl != null)
				{
					return nodeEl;
				}
			}

			return null;
		}

		NodeElement SearchPipingComponent(string system, string segmentid, string id)
		{
			foreach (PipingSystem pipingSystem in _pipingsystems)
			{
				if (pipingSystem.TagName == system)
				{
					// A null segment id marks a property break held by the system itself, not by a
					// segment.
					if (segmentid == null)
					{
						return pipingSystem.SearchPropertyBreak(id);
					}
					PipingSegment segment = pipingSystem.SearchSegment(segmentid);
					if (segment != null)
					{
						return segment.SearchNodeElement(id);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// With a null nozzle id, any top-level element whose tag equals equipname is returned.
		/// Otherwise only Equipment elements are searched, recursively, for that nozzle.
		/// </summary>
		NodeElement SearchNozzle(string equipname, string nozzleid)
		{
			foreach (NodeElement element in _nodes)
			{
				if (nozzleid == null)
				{
					if (element.TagName == equipname)
					{
						return element;
					}
				}
				else if (element is Equipment)
				{
					Nozzle nozzle = ((Equipment)element).SearchNozzle(equipname, nozzleid);
					if (nozzle != null)
					{
						return nozzle;
					}
				}
			}

			return null;
		}
	}
}
