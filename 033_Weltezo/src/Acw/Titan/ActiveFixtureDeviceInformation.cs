using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A device (visualiser, media server) that shares its fixtures with the console.
    /// </summary>
    [DataContract]
    public class ActiveFixtureDeviceInformation : IExtensibleDataObject
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string IpAddress { get; set; }

        [DataMember]
        public ActiveFixtureDeviceType DeviceType { get; set; }

        [DataMember]
        public bool SupportsUserNumbers { get; set; }

        /// <summary>The fixtures the device shares.</summary>
        [DataMember]
        public List<ActiveFixtureInformation> Fixtures { get; set; } = new List<ActiveFixtureInformation>();

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
