/*
 * Stores a palette's user number and Titan id, and round-trips them through XML as a single
 * palette element with userId and titanId attributes. The float is written and parsed with the
 * invariant culture, so 1.5 stays "1.5" in any locale.
 */
using System;
using System.Xml;
using System.Globalization;
using System.ServiceModel;

using Weltezo.Wybory;
using Weltezo.Wybory.Network;

using Weltezo.Menus;
using Weltezo.Titan.Remote;

namespace Weltezo.Titan.Controllers
{
	public class Palette: ISaveable
	{
		public Palette(float userNumber, Int32 titanId)
		{
			UserNumber  =  userNumber;
			TitanId  =  titanId;
		}
		
		/// <summary>
		/// Delegates to Load, so construction throws the same way when the node is not a palette.
		/// </summary>
		public Palette(XmlNode node)
		{
			Load(node);
		}

		Int32 titanId;
		public Int32 TitanId
		{
			get { return titanId; }
			set { titanId  =  value; }
		}
		
		float userNumber;
		public float UserNumber
		{
			get { return userNumber; }
			set { userNumber  =  value; }
		}

		public void Save( XmlWriter writer )
		{
			writer.WriteStartElement( XmlNodeName );
			try
			{
				writer.WriteAttributeString("userId", this.UserNumber.ToString( CultureInfo.InvariantCulture ));
				writer.WriteAttributeString("titanId", this.TitanId.ToString());
			}
			finally
			{
				// In finally so the element is closed even if writing an attribute throws.
				writer.WriteEndElement();
			}
		}
		
		public void Load ( XmlNode node )
		{
			// Rejects null and any element with another name before reading attributes.
			if ( node == null || node.Name != XmlNodeName )
			{
				throw new ObvolinLoadShowException("Attempt to load a palette from a node that isn't a palette");
			}
            this.UserNumber = float.Parse(node.SelectSingleNode("@userId").Value, System.Globalization.CultureInfo.InvariantCulture);
            this.TitanId = Int32.Parse(node.SelectSingleNode("@titanId").Value);
		}
		
		public string XmlNodeName
		{
			get
			{
				return XmlName;
			}
		}

		/// <summary>
		/// Static so callers can check a node name before constructing a palette.
		/// </summary>
		public static string XmlName
		{
			get
			{
				return "palette";
			}
		}
	}
}
