using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The console server a client is connected to: its device information plus the show it runs.
    /// IsMatchingSoftwareVersion is set by the client after comparing versions, not sent.
    /// </summary>
    [DataContract]
    public class AcwTitanNetServerInformation : AcwTitanNetDeviceInformation
    {
        [DataMember]
        public string ShowName { get; set; }

        [DataMember]
        public string DefaultShowDirectory { get; set; }

        [DataMember]
        public AcwTitanNetDeviceInformation BackupTarget { get; set; }

        public bool IsMatchingSoftwareVersion { get; set; }

        [DataMember]
        public AcwSecurityMode SecurityMode { get; set; }

        [DataMember]
        public bool DmxEnabled { get; set; }

        [DataMember]
        public System.Collections.Generic.List<AcwTitanNetDeviceInformation> Clients { get; set; }
    }
}
