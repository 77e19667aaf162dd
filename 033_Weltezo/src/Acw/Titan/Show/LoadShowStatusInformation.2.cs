/*
 * Load-show notification carrying a state for the inherited InfoType instead of a number.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Show
{
    [DataContract]
    public class LoadShowStatusInformation : LoadShowInformationNotification
    {
        [DataMember]
        public LoadShowProgressTypeState Status { get; set; }
    }
}
