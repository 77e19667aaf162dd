/*
 * Converts a WPF stroke collection to and from XML: each stroke is written as its stylus points
 * followed by its drawing attributes, and the Load overloads rebuild strokes in document order.
 * Save(string) wraps Save(XmlWriter) in a whole document, and Verbose picks indentation, long
 * element names and 8 rather than 2 decimal places. Loading accepts both element name forms, so
 * files saved either way read back. Numbers use the invariant culture on both sides, so a file
 * reads the same in any locale.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Globalization;

namespace Weltezo.General.IconLibrary
{
	public class StrokeCollectionXmlHelper
	{
		public bool Verbose { get; set; }

		public void Save(string filename, StrokeCollection strokeCollection)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = Verbose;
			using (XmlWriter writer = XmlWriter.Create(filename, settings))
			{
				writer.WriteStartDocument();
				Save(writer, strokeCollection);
				writer.WriteEndDocument();
				writer.Close();
			}
		}
		public void Save(XmlWriter writer, StrokeCollection strokeCollection)
		{
			writer.WriteStartElement("strokeCollection");

			foreach (Stroke stroke in strokeCollection)
			{
				Save(writer, stroke);
			}

			writer.WriteEndElement();
		}
		private void Save(XmlWriter writer, Stroke stroke)
		{
			writer.WriteStartElement("stroke");

			// When FitToCurve is set, this writes the fitted Bezier points rather than the raw
			// input points, so a reloaded stroke may differ in point count from the one drawn.
			Save(writer, stroke.GetBezierStylusPoints() );

			Save(writer, stroke.DrawingAttributes);

			writer.WriteEndElement();
		}
		private void Save(XmlWriter writer, DrawingAttributes drawingAttributes)
		{
			writer.WriteStartElement("drawingAttributes");

			writer.WriteAttributeString("fitToCurve", drawingAttributes.FitToCurve.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("width", drawingAttributes.Width.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("height", drawingAttributes.Height.ToString(CultureInfo.InvariantCulture));
			// serialise colour separately
			string colourAsString = TypeDescriptor.GetConverter(typeof(Color)).ConvertToString(drawingAttributes.Color);
			writer.WriteAttributeString("colour", colourAsString);

			writer.WriteEndElement();
		}

		// compress this by 10% by making both keys a 1 char key
		private void Save(XmlWriter writer, StylusPointCollection pointCollection)
		{
			// The short names are only valid because FactoryLoadStroke and
			// FactoryLoadPointCollection query "stylusPointCollection|spc" and "stylusPoint|p";
			// changing a name here without changing those queries makes older or newer files
			// unreadable.
			writer.WriteStartElement( Verbose ? "stylusPointCollection" : "spc");
			foreach (var point in pointCollection)
			{
				Save(writer, point);
			}
			writer.WriteEndElement();
		}
		private void Save(XmlWriter writer, StylusPoint stylusPoint)
		{
			writer.WriteStartElement(Verbose ? "stylusPoint" : "p");
			// In non-verbose mode 12.3456 is written as "12.35", so precision below a hundredth is
			// lost.
			writer.WriteAttributeString("x", Math.Round(stylusPoint.X, Verbose ? 8 : 2).ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("y", Math.Round(stylusPoint.Y, Verbose ? 8 : 2).ToString(CultureInfo.InvariantCulture));
			writer.WriteEndElement();
		}

		public StrokeCollection Load(string filename)
		{
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			document.Load(filename);
			// A root element other than strokeCollection gives null here.
			return Load(document.SelectSingleNode("strokeCollection"));
		}
		public StrokeCollection Load(XmlNode node)
		{
			if (node != null)
			{
				List<Stroke> strokes = new List<Stroke>();
				foreach (XmlNode xmlStroke in node.SelectNodes("stroke"))
				{
					strokes.Add(FactoryLoadStroke(xmlStroke));
				}

				return new StrokeCollection(strokes);
			}

			// A missing node yields null rather than an empty collection; ScribbleIcon treats null
			// strokes as having none and falls back to its bitmap.
			return null;
		}
		internal Stroke FactoryLoadStroke(XmlNode strokeNode)
		{
			// If a stroke has neither point element, the null node makes the point loader fail,
			// and a stroke with zero points is rejected by the Stroke constructor.
			Stroke stroke = new Stroke(FactoryLoadPointCollection(strokeNode.SelectSingleNode("stylusPointCollection|spc")));
			XmlNode drawingAttributesNode = strokeNode.SelectSingleNode("drawingAttributes");
			if (drawingAttributesNode != null)
			{
				Load(drawingAttributesNode, stroke.DrawingAttributes);
			}
			return stroke;
		}

		private void Load(XmlNode node, DrawingAttributes drawingAttributes)
		{
			XmlNode attr = node.SelectSingleNode("@fitToCurve");
			bool fitToCurve = true;
			// FitToCurve is only assigned on a successful parse, so an absent or unreadable value
			// leaves the attribute's existing setting.
			if ( attr != null && bool.TryParse(attr.Value, out fitToCurve) )
			{
				drawingAttributes.FitToCurve = fitToCurve;
			}

			attr = node.SelectSingleNode("@width");
			double width;
			if ( attr != null && double.TryParse(attr.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out width) )
			{
				drawingAttributes.Width = width;
			}
			attr = node.SelectSingleNode("@height");
			double height;
			if ( attr != null && double.TryParse(attr.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out height) )
			{
				drawingAttributes.Height = height;
			}
			attr = node.SelectSingleNode("@colour");
			if ( attr != null )
			{
				// An unrecognised colour string throws rather than falling back to a default.
				drawingAttributes.Color = (Color)ColorConverter.ConvertFromString( attr.Value );
			}

		}

		private StylusPointCollection FactoryLoadPointCollection(XmlNode xmlNode)
		{
			List<StylusPoint> stylusPoints = new List<StylusPoint>();

			foreach (XmlNode subNode in xmlNode.SelectNodes("stylusPoint|p"))
			{
				stylusPoints.Add(FactoryLoadStylusPoint(subNode));
			}

			return new StylusPointCollection(stylusPoints);
		}
		private StylusPoint FactoryLoadStylusPoint(XmlNode strokeNode)
		{
			// A missing or unparsable coordinate ends up as 0, since TryParse also writes 0 on
			// failure.
			double x = 0, y = 0;

			XmlNode attr = strokeNode.SelectSingleNode("@x");
			if (attr != null)
				double.TryParse(attr.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out x);

			attr = strokeNode.SelectSingleNode("@y");
			if (attr != null)
				double.TryParse(attr.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out y);

			return new StylusPoint(x, y);
		}
	}
}
