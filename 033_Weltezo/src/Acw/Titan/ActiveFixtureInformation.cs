using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A fixture a device shares: its id on the device and what the console knows it by.
    /// </summary>
    [DataContract]
    public class ActiveFixtureInformation : IExtensibleDataObject
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public int DeskId { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Legend { get; set; }

        [DataMember]
        public string Manufacturer { get; set; }

        [DataMember]
        public AcwUserNumber UserNumber { get; set; }

        [DataMember]
        public int DmxChannelCount { get; set; }

        [DataMember]
        public DmxAssignment DmxAddress { get; set; }

        [DataMember]
        public AtlaBaseKey AtlaBaseId { get; set; }

        [DataMember]
        public Guid CaptureId { get; set; }

        [DataMember]
        public string ModeName { get; set; }

        [DataMember]
        public bool HasPersonality { get; set; }

        /// <summary>
        /// Where the device has the fixture; null when it gives no position.
        /// </summary>
        [DataMember]
        public PhysicalFixtureInformation Location { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
