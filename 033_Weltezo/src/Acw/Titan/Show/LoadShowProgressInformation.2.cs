/*
 * Load-show notification carrying a float progress value alongside the inherited InfoType.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Show
{
    [DataContract]
    public class LoadShowProgressInformation : LoadShowInformationNotification
    {
        [DataMember]
        public float Value { get; set; }
    }
}
