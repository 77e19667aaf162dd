/*
 * Groups NDI preview settings for one computer as a data contract with extension data: the
 * computer name, whether previews are automatic, and the stream list.
 */
namespace Weltezo.Acw.Ai
{
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	[DataContract]
	public class MediaServerNdiPreviewInformation : IExtensibleDataObject
	{
		#region Generated Properties description="MediaServerNdiPreviewInformation"

		[DataMember]
		public string ComputerName { get; set; }

		[DataMember]
		public bool AutoNdiPreviews { get; set; }

		/// <summary>
		/// Null after deserialization when absent from the data.
		/// </summary>
		[DataMember]
		public List<MediaServerNdiStreamInformation> Streams { get; set; }
		#endregion

		#region IExtensibleDataObject Members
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
		#endregion
	}
}
