/*
 * Holds a graphic's id, format and raw bytes as a data contract. It converts the bytes to and from
 * a small XML fragment whose single element carries them as Base64 text.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Weltezo.Acw.Graphics
{
	[DataContract]
	public class AcwGraphic : IExtensibleDataObject
	{
		/// <summary>
		/// No declaration, no byte-order mark and no indentation; CloseOutput false leaves the
		/// MemoryStream open when the writer is disposed.
		/// </summary>
		public static XmlWriterSettings GetXmlDataSettings = new XmlWriterSettings { CloseOutput = false, Encoding = new System.Text.UTF8Encoding(false), Indent = false, OmitXmlDeclaration = true };

		public const string NodeName = "acwGraphic";

		[DataMember]
		public virtual AcwGraphicId Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		private AcwGraphicId id;

		[DataMember]
		public GraphicFormats Type
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
			}
		}

		private GraphicFormats type;

		[DataMember]
		public byte[] Data
		{
			get
			{
				return data;
			}
			set
			{
				data = value;
			}
		}

		private byte[] data;

		public byte[] GetXmlFromData()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (XmlWriter writer = XmlWriter.Create(stream, GetXmlDataSettings))
				{
					writer.WriteStartElement(NodeName);
					writer.WriteString(System.Convert.ToBase64String(Data));
					writer.WriteEndElement();
				}

				// Read after the writer's using block, so its disposal has flushed the element
				// into the stream.
				return stream.ToArray();
			}
		}

		public void SetDataFromXml(byte[] XmlCompatibleData)
		{
			using (MemoryStream stream = new MemoryStream(XmlCompatibleData))
			{
				XmlDocument document = new XmlDocument();
				document.Load(stream);
				// The element must be the document root and be named acwGraphic; otherwise node is
				// null and the next line throws.
				XmlNode node = document.SelectSingleNode(NodeName);
				Data = System.Convert.FromBase64String(node.InnerText);
			}
		}

		public System.Runtime.Serialization.ExtensionDataObject ExtensionData
		{
            get
            {
                return extensionDataField;
            }
            set
            {
                extensionDataField = value;
            }
		}

		private ExtensionDataObject extensionDataField;
	}
}
