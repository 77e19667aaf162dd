using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A fixture model (personality) the show holds: its database id, maker and model name.
    /// </summary>
    [DataContract]
    public class AcwFixtureModelInformation : IExtensibleDataObject
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Manufacturer { get; set; }

        [DataMember]
        public string Model { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
