/*
 * Describes one NDI stream by name, numeric type and resolution as a COM-visible data contract
 * that keeps unknown members on round trips.
 */
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace Weltezo.Acw.Ai
{
	[DataContract]
	[ComVisible(true)]
	[Guid("1C2C49C4-851E-4F34-B196-9EA02CB97FA7")]
	public class MediaServerNdiStreamInformation : IExtensibleDataObject
	{
		#region Generated Properties description="MediaServerNdiStreamInformation"

		[DataMember]
		public string StreamName { get; set; }

		/// <summary>
		/// Kept as an int; nothing here limits its values.
		/// </summary>
		[DataMember]
		public int StreamType { get; set; }

		[DataMember]
		public int ResolutionX { get; set; }

		[DataMember]
		public int ResolutionY { get; set; }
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
