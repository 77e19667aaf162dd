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
        public AcwTitanNetServerInformation()
        {
        }

        /// <summary>
        /// The server information of a device known only by its device information.
        /// </summary>
        public AcwTitanNetServerInformation(AcwTitanNetDeviceInformation source)
            : base(source)
        {
        }

        [DataMember]
        public string ShowName { get; set; }

        [DataMember]
        public string DefaultShowDirectory { get; set; }

        [DataMember]
        public AcwTitanNetDeviceInformation BackupTarget { get; set; }

        [DataMember]
        public AcwSecurityMode SecurityMode { get; set; }

        [DataMember]
        public bool DmxEnabled { get; set; }

        /// <summary>When the server's licence runs out (UTC).</summary>
        [DataMember]
        public System.DateTime LicenseExpiryDate { get; set; }

        [DataMember]
        public System.Collections.Generic.List<AcwTitanNetDeviceInformation> Clients { get; set; }
    }
}
