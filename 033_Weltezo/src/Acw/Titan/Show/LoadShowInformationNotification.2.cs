/*
 * Abstract base for load-show notifications; InfoType tags each one, and subclasses add a value or
 * a state.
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
