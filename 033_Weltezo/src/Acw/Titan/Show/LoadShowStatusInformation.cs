/*
 * Load-show notification that adds a status state to the inherited progress type.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Show
{
	[DataContract]
	public class LoadShowStatusInformation : LoadShowInformationNotification
	{
		public LoadShowStatusInformation()
		{
			
		}

		[DataMember]
		public LoadShowProgressTypeState Status { get; set; }
	}
}
