/*
 * Serializable description of a new show: the show parts in WipeOptions, the new show type and the
 * show information. Unknown members are kept through ExtensionData.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Show
{
	[DataContract]
	public class NewShowInformation : IExtensibleDataObject
	{
		private AcwShowParts wipeOptions;

		[DataMember]
		public AcwShowParts WipeOptions
		{
			get { return wipeOptions; }
			set { wipeOptions = value; }
		}

		[DataMember]
		public AcwNewShowType NewShowType { get; set; }

        [DataMember]
        public AcwShowInformation Show { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }
	}
}
