using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using Weltezo.Personality.FixtureResources;

namespace Weltezo.Personality
{
	/// <summary>
	/// An image file required by a fixture definition
	/// </summary>
	[Serializable]
	public class Swatch : FixtureResourceItem
	{
		/// <summary>
		/// File extensions are stored with their leading dot and lower case; HashSet matching is
		/// case sensitive by default.
		/// </summary>
		public static HashSet<string> SupportedFileTypes
		{
			get { return supportedFileTypes; }
		}

		public override string XmlNodeName { get { return "Swatch"; } }

		#region Construction

		public Swatch()
		{

		}
		#endregion
		#region Import/Export

		/// <summary>
		/// Read in this Swatch element from the given XML
		/// </summary>
		internal override void ReadXml(XPathNavigator xml, ParseData data)
		{
			base.ReadXml(xml, data);
		}
		/// <summary>
		/// Write out this element in Xml format
		/// </summary>
		public override void WriteXml(XmlWriter xml)
		{
			// The subclass writes the wrapping element and the base class writes the content
			// inside it.
			xml.WriteStartElement(this.XmlNodeName);
			base.WriteXml(xml);
			xml.WriteEndElement();
		}

		#endregion
		private static HashSet<string> supportedFileTypes = new HashSet<string>() {
			".png", // Good Transparency Support
			".jpg" // Best File Size
		};
	}
}
