/*
 * Abstract serializable base for load-show notifications, carrying a progress type shared by its
 * subclasses and keeping unknown members on a round trip.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Show
{
	[DataContract]
	public abstract class LoadShowInformationNotification : IExtensibleDataObject
	{
		[DataMember]
		public AcwLoadShowProgressType InfoType { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }
	}
}
