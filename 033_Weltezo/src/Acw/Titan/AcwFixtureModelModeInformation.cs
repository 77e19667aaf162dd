using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// One mode of a fixture model: its ids, names and the features the console reads from it.
    /// </summary>
    [DataContract]
    public class AcwFixtureModelModeInformation : IExtensibleDataObject
    {
        [DataMember]
        public AcwModelIdPair Id { get; set; }

        [DataMember]
        public string Manufacturer { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public string Mode { get; set; }

        [DataMember]
        public string ShortName { get; set; }

        [DataMember]
        public int ChannelCount { get; set; }

        [DataMember]
        public AtlaBaseKey AtlaBase { get; set; }

        [DataMember]
        public bool IsDimmer { get; set; }

        [DataMember]
        public bool HasPan { get; set; }

        [DataMember]
        public bool HasTilt { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
