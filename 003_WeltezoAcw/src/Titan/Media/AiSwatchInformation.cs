/*
 * Describes a media swatch (its bank index and name, file ArtNet channel, filename, graphic and
 * state) and groups swatches under a node id. Both classes are data contracts that keep unknown
 * members in ExtensionData.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Media
{
	[DataContract]
	public class AiSwatchInformation : IExtensibleDataObject
	{
		/// <summary>
		/// The index and channel start at -1 and the strings start empty when built with new; the
		/// serializer skips these initializers, so absent members deserialize as 0 or null.
		/// </summary>
		private int bankIndex = -1;
		private string bankName = string.Empty;
		private int fileArtNetChannel = -1;
		private string filename = string.Empty;
		private Graphics.AcwGraphic swatch;
		private AcwSwatchState swatchState;

		[DataMember]
		public int BankIndex
		{
			get { return bankIndex; }
			set { bankIndex = value; }
		}

		[DataMember]
		public string BankName
		{
			get { return bankName; }
			set { bankName = value; }
		}

		[DataMember]
		public int FileArtNetChannel
		{
			get { return fileArtNetChannel; }
			set { fileArtNetChannel = value; }
		}

		[DataMember]
		public string Filename
		{
			get { return filename; }
			set { filename = value; }
		}

		[DataMember]
		public Graphics.AcwGraphic Swatch
		{
			get { return swatch; }
			set { swatch = value; }
		}

		[DataMember]
		public AcwSwatchState SwatchState
		{
			get { return swatchState; }
			set { swatchState = value; }
		}

		private ExtensionDataObject extensionDataField;

		public ExtensionDataObject ExtensionData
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
	}

	[DataContract]
	public class AiSwatchInformationCollection : IExtensibleDataObject
	{
		private string nodeId = string.Empty;
		/// <summary>
		/// Null until set; a lazy sequence assigned here is enumerated again each time it is read
		/// or serialized.
		/// </summary>
		private IEnumerable<AiSwatchInformation> swatches;

		[DataMember]
		public string NodeId
		{
			get { return nodeId; }
			set { nodeId = value; }
		}

		[DataMember]
		public IEnumerable<AiSwatchInformation> Swatches
		{
			get { return swatches; }
			set { swatches = value; }
		}

		private ExtensionDataObject extensionDataField;

		public ExtensionDataObject ExtensionData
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
	}
}
