/*
 * Load-show notification that adds a float progress value to the inherited progress type.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Show
{
	[DataContract]
	public class LoadShowProgressInformation : LoadShowInformationNotification
	{
		public LoadShowProgressInformation()
		{
			
		}

		[DataMember]
		public float Value { get; set; }
	}
}
