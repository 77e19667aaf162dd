using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Entities
{
    /// <summary>
    /// The fields every console entity carries: database id, legend, icon, halo and user number.
    /// Derived information classes add their own members.
    /// </summary>
    [DataContract]
    public class AcwTitanEntityInformation : ITitanEntity, IExtensibleDataObject
    {
        [DataMember]
        public virtual int Id { get; set; }

        [DataMember]
        public virtual string Legend { get; set; }

        [DataMember]
        public int IconId { get; set; }

        [DataMember]
        public AcwColour Halo { get; set; }

        [DataMember]
        public AcwUserNumber UserNumber { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
