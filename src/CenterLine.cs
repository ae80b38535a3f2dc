/*
 * Holds a polyline and turns it into CenterLine output. Load reads the points from a
 * CenterLine-shaped node, together with the label position and box from GenericAttributes.
 * LoadShapes derives such a node from a component's drawn shapes: it clones the component, drops
 * shapes that are not straight horizontal or vertical runs of length 2 or more, and averages pairs
 * of the remaining shapes into midpoint coordinates before calling Load. CheckDirection may flag
 * the line as reversed relative to a reference point. GenXml then writes the points in converted
 * coordinates, in reverse order when flagged, plus a LabelAt element.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Xml;
using System.Globalization;

namespace ISOParser
{
	public class CenterLine : BaseElement
	{
		/// <summary>
		/// Points are kept in source coordinates and converted only when output is generated.
		/// </summary>
		List<Point> _points;
		/// <summary>
		/// Set only by CheckDirection and never cleared, so one call that flags reversal stays in
		/// effect.
		/// </summary>
		bool _reverse;
		string _id;
		/// <summary>
		/// These stay 0 when there is no Attachment attribute set, yet GenXml always writes LabelAt
		/// from them.
		/// </summary>
		double _labx, _laby, _labw, _labh;

		public CenterLine(Parser parser)
			: base(parser)
		{
			_points = new List<Point>();
			_reverse = false;
		}

		/// <summary>
		/// Load does not clear _points, so calling it again appends another set of coordinates.
		/// </summary>
		public void Load(XmlNode root)
		{
			XmlNode remnode = root.SelectSingleNode("GenericAttributes");
			if (remnode != null)
			{
				// A GenericAttributes child is expected to carry a Set attribute. Only the
				// "Attachment" set is read, and only its LabelPosition and LabelBox entries.
				string setvalue = remnode.Attributes["Set"].Value;
				if (setvalue == "Attachment")
				{
					foreach (XmlNode node1 in remnode.ChildNodes)
					{
						string name = node1.Attributes["Name"].Value;
						switch (name)
						{
							case "LabelPosition":
							{
								// The value is a comma pair: "12.5,30" gives _labx 12.5 and _laby
								// 30. LabelBox is parsed the same way into width and height.
								string[] points = node1.Attributes["Value"].Value.Split(new char[] { ',' });
								_labx = double.Parse(points[0], CultureInfo.InvariantCulture.NumberFormat);
								_laby = double.Parse(points[1], CultureInfo.InvariantCulture.NumberFormat);
							}
							break;
							case "LabelBox":
							{
								string[] points = node1.Attributes["Value"].Value.Split(new char[] { ',' });
								_labw = double.Parse(points[0], CultureInfo.InvariantCulture.NumberFormat);
								_labh = double.Parse(points[1], CultureInfo.InvariantCulture.NumberFormat);
							}
							break;
						}
					}
				}
			}

			if (root.Attributes["ID"] != null)
			{
				// Keeps the second dot-separated part, so "CL.7" gives "7". An ID without a dot
				// leaves only one part, and indexing [1] then throws.
				string[] array = root.Attributes["ID"].Value.Split('.');
				_id = array[1];
			}

			XmlNodeList links = root.SelectNodes("Coordinate");
			foreach (XmlNode node in links)
			{
				double x = double.Parse(node.Attributes["X"].Value, CultureInfo.InvariantCulture.NumberFormat);
				double y = double.Parse(node.Attributes["Y"].Value, CultureInfo.InvariantCulture.NumberFormat);
				_points.Add(new Point(x, y));
			}
		}

		public void LoadShapes(XmlNode root)
		{
			// make a copy of the component node and resize to convert to centerline
			XmlNode node = root.CloneNode(true);
			FilterCenterLine(node);
			XmlNode newnode = ConvertToCenterLine(node);
			Load(newnode);
		}

		/// <summary>
		/// Compares squared distances from (x, y) to the two ends. For points (0,0)…(10,0) and
		/// reference (1,0), l1 = 1 and l2 = 81, so the line is reversed and output ends at the end
		/// nearest the reference. Ties keep the stored order.
		/// </summary>
		public void CheckDirection(double x, double y)
		{
			if (_points.Count == 0)
			{
				return;
			}
			int num = _points.Count - 1;
			double dx1 = (_points[0].X - x);
			double dy1 = (_points[0].Y - y);
			double l1 = dx1 * dx1 + dy1 * dy1;

			double dx2 = (_points[num].X - x);
			double dy2 = (_points[num].Y - y);
			double l2 = dx2 * dx2 + dy2 * dy2;

			if (l1 < l2)
			{
				_reverse = true;
			}
		}

		/// <summary>
		/// Declared without override, so calling Report through a BaseElement reference runs
		/// BaseElement.Report instead of this point list.
		/// </summary>
		public string Report()
		{
			string points = "(";
			foreach (Point point in _points)
			{
				points += point.X.ToString(CultureInfo.InvariantCulture.NumberFormat) + "," + point.Y.ToString(CultureInfo.InvariantCulture.NumberFormat) + " ";
			}
			points += ")\r\n";

			return points;
		}

		/// <summary>
		/// Writes the points in stored order, ignoring _reverse and the label.
		/// </summary>
		public override void GenXaml(StreamWriter sw)
		{
			string points = "";
			double x, y;

			foreach (Point point in _points)
			{
				_parser.ConvCoord(point.X, point.Y, out x, out y);

				points += x.ToString(CultureInfo.InvariantCulture.NumberFormat) + "," + y.ToString(CultureInfo.InvariantCulture.NumberFormat) + " ";
			}

			sw.WriteLine("<Canvas>");
			sw.WriteLine("<Polyline Stroke=\"Black\" Points=\"" + points + "\" />");
			sw.WriteLine("</Canvas>");
		}

		public override void GenXml(XmlNode root)
		{
			XmlElement xLine = root.OwnerDocument.CreateElement("CenterLine");

			XmlAttribute xid = root.OwnerDocument.CreateAttribute("ID");
			xid.Value = _id;
			xLine.Attributes.Append(xid);

			XmlAttribute xattr = root.OwnerDocument.CreateAttribute("Points");

			string points = "";
			double x, y;

			// Walks the list backwards, so stored (0,0),(10,0) is written as the converted (10,0)
			// followed by (0,0).
			if (_reverse)
			{
				// reverse the direction of line
				for (int i = _points.Count - 1; i >= 0; i--)
				{
					Point point = _points[i];
					_parser.ConvCoord(point.X, point.Y, out x, out y);

					points += x.ToString(CultureInfo.InvariantCulture.NumberFormat) + "," + y.ToString(CultureInfo.InvariantCulture.NumberFormat) + " ";
				}
			}
			else
			{
				foreach (Point point in _points)
				{
					_parser.ConvCoord(point.X, point.Y, out x, out y);

					points += x.ToString(CultureInfo.InvariantCulture.NumberFormat) + "," + y.ToString(CultureInfo.InvariantCulture.NumberFormat) + " ";
				}
			}

			xattr.Value = points;
			xLine.Attributes.Append(xattr);

			// Only the label position is converted. Width and height are written as read.
			_parser.ConvCoord(_labx, _laby, out x, out y);
			XmlElement eLabel = AddElement("LabelAt", xLine);
			AddAttribute(eLabel, "x", x.ToString(CultureInfo.InvariantCulture.NumberFormat));
			AddAttribute(eLabel, "y", y.ToString(CultureInfo.InvariantCulture.NumberFormat));
			AddAttribute(eLabel, "width", _labw.ToString(CultureInfo.InvariantCulture.NumberFormat));
			AddAttribute(eLabel, "height", _labh.ToString(CultureInfo.InvariantCulture.NumberFormat));

			root.AppendChild(xLine);
		}

		/// <summary>
		/// Keeps a shape only when every later coordinate shares X or Y with the first. Each
		/// differing X or Y overwrites the recorded length. For example, (0,0),(0,1.5) gives dYDist
		/// 1.5 and dXDist 0, so it is rejected. (0,0),(5,0) is kept. A shape with one coordinate
		/// has both lengths 0 and is rejected.
		/// </summary>
		bool FilterShape(XmlNode oShapeNode)
		{
			double dX0 = 0.0;
			double dY0 = 0.0;
			double dXDist = 0.0;
			double dYDist = 0.0;
			bool bFirst = true;
			XmlNodeList coords = oShapeNode.SelectNodes("Coordinate");

			foreach (XmlNode coord in coords)
			{
				double x, y;
				GetCoordinate(coord, out x, out y);

				if (bFirst)
				{
					bFirst = false;
					dX0 = x;
					dY0 = y;
				}
				else
				{
					// One of the coordinates must be common with the others.
					if (x != dX0 && y != dY0)
					{
						return false;
					}
					else
					{
						// Only X coordinate different -> compute horizontal length.
						if (x != dX0)
						{
							dXDist = Math.Abs(x - dX0);
						}
						else if (y != dY0)
						{
							// Only Y coordinate different -> compute vertical length.
							dYDist = Math.Abs(y - dY0);
						}
					}
				}
			}
			// if dX or dY is zero, so this is vertical or horizontal center line, we
			// should ignore the orther line with smaller length
			if (dXDist == 0.0 && dYDist < 2.0)
			{
				return false;
			}
			if (dYDist == 0.0 && dXDist < 2.0)
			{
				return false;
			}
			return true;
		}

		private void FilterCenterLine(XmlNode oNode)
		{
			// ChildNodes is a live list. After RemoveChild the next node slides into index i, so i
			// and size are decremented to revisit that index within the new count.
			XmlNodeList childNodes = oNode.ChildNodes;
			int size = childNodes.Count;

			for (int i = 0; i < size; ++i)
			{
				XmlNode childNode = childNodes[i];

				if (childNode.Name == "Shape")
				{ // we are only interested in 'Shape' nodes below.
					if (FilterShape(childNode) == false)
					{
						oNode.RemoveChild(childNode);
						--i;
						--size; // since out of range after removeChild, need to adjust for.
					}
				}
			}
		}

		/// <summary>
		/// Builds a CenterLine node from the midpoints of the paired shapes of a component.
		/// </summary>
		/// <param name="oComponentNode">Component node holding the shapes</param>
		/// <returns>The new CenterLine node</returns>
		private XmlNode ConvertToCenterLine(XmlNode oComponentNode)
		{
			XmlDocument oDoc = oComponentNode.OwnerDocument;
			XmlNode oCenterLine = oDoc.CreateElement("CenterLine");
			XmlNodeList oShapeNodes = oComponentNode.SelectNodes("Shape");

			// copy the Extent and Presentation of component to the CenterLine 
			int cnt = oComponentNode.ChildNodes.Count;
			for (int i = 0; i < cnt; i++)
			{
				XmlNode oComponentChild = oComponentNode.ChildNodes[i];
				if (oComponentChild.Name == "Extent" || oComponentChild.Name == "Presentation")
				{
					oCenterLine.AppendChild(oComponentChild);
					i--;
					cnt--;
				}
			}

			int iCoordinatesAdded = 0;
			int iNodeCnt = oShapeNodes.Count;
			double dLastCenterPointX = 0.0;
			double dLastCenterPointY = 0.0;
			// Averages the first and second coordinates of the paired shapes. Shapes (0,0)-(10,0)
			// and (0,2)-(10,2) give the midpoints (0,1) and (10,1).
			for (int k = 0; k + 1 < iNodeCnt; k += 2)
			{
				XmlNode node0 = oShapeNodes[k];
				XmlNode node1 = oShapeNodes[k + 1];

				for (int i = 0; i < 2; i++)
				{
					XmlNode coord0 = node0.SelectNodes("Coordinate")[i];
					XmlNode coord1 = node1.SelectNodes("Coordinate")[i];

					double x0, y0;
					GetCoordinate(coord0, out x0, out y0);

					double x1, y1;
					GetCoordinate(coord1, out x1, out y1);

					double xCenter = (x0 + x1) / 2;
					double yCenter = (y0 + y1) / 2;

					// Weed out common center points.
					if ((k > 0) && ((i == 0) && (xCenter == dLastCenterPointX) && (yCenter == dLastCenterPointY)))
					{
						continue;
					}

					iCoordinatesAdded++;
					XmlNode oNode = oDoc.CreateElement("Coordinate");
					XmlAttribute oAttrib = oDoc.CreateAttribute("X");
					oAttrib.Value = xCenter.ToString(CultureInfo.InvariantCulture.NumberFormat);
					oNode.Attributes.Append(oAttrib);
					oAttrib = oDoc.CreateAttribute("Y");
					oAttrib.Value = yCenter.ToString(CultureInfo.InvariantCulture.NumberFormat);
					oNode.Attributes.Append(oAttrib);
					oAttrib = oDoc.CreateAttribute("Z");
					// Z is always written as "0.0"; Load reads only X and Y.
					oAttrib.Value = "0.0";
					oNode.Attributes.Append(oAttrib);
					oCenterLine.AppendChild(oNode);

					// Only the pair's second midpoint is remembered for the duplicate check.
					if (i > 0)
					{
						dLastCenterPointX = xCenter;
						dLastCenterPointY = yCenter;
					}
				}
			}

			// NumPoints counts the coordinates actually emitted after duplicates were dropped.
			XmlAttribute oAttribute = oDoc.CreateAttribute("NumPoints");
			oAttribute.Value = iCoordinatesAdded.ToString();
			oCenterLine.Attributes.Append(oAttribute);
			return oCenterLine;
		}

		/// <summary>
		/// This function reads and returns the coordinate information.
		/// </summary>
		/// <param name="oNode">XmlNode that contains the coordinate information</param>
		/// <param name="dX">Output X value</param>
		/// <param name="dY">Output Y value</param>
		private void GetCoordinate(XmlNode oNode, out double dX, out double dY)
		{
			dX = double.Parse(oNode.Attributes["X"].Value, CultureInfo.InvariantCulture.NumberFormat);
			dY = double.Parse(oNode.Attributes["Y"].Value, CultureInfo.InvariantCulture.NumberFormat);
		}
	}
}
