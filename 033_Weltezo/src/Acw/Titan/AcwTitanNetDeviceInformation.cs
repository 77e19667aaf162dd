using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A device on the console network (console, server, processing node): its identity, address
    /// and network adaptors.
    /// </summary>
    [DataContract]
    [KnownType(typeof(AcwTitanNetServerInformation))]
    [KnownType(typeof(AcwDfeNodeInformation))]
    public class AcwTitanNetDeviceInformation : IExtensibleDataObject
    {
        public AcwTitanNetDeviceInformation()
        {
        }

        /// <summary>
        /// Copies every member of the source; a null source leaves the defaults.
        /// </summary>
        public AcwTitanNetDeviceInformation(AcwTitanNetDeviceInformation source)
        {
            if (source == null)
                return;

            Id = source.Id;
            Legend = source.Legend;
            ComputerName = source.ComputerName;
            ConsoleType = source.ConsoleType;
            HardwareIdentifier = source.HardwareIdentifier;
            EndPointAddress = source.EndPointAddress;
            IdColour = source.IdColour;
            SoftwareVersion = source.SoftwareVersion;
            ServerMode = source.ServerMode;
            OwnerName = source.OwnerName;
            OwnerError = source.OwnerError;
            Adaptors = source.Adaptors;
        }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Legend { get; set; }

        [DataMember]
        public string ComputerName { get; set; }

        [DataMember]
        public int ConsoleType { get; set; }

        [DataMember]
        public string HardwareIdentifier { get; set; }

        [DataMember]
        public string EndPointAddress { get; set; }

        [DataMember]
        public AcwColour IdColour { get; set; }

        [DataMember]
        public string SoftwareVersion { get; set; }

        [DataMember]
        public AcwDeviceMode ServerMode { get; set; }

        [DataMember]
        public string OwnerName { get; set; }

        [DataMember]
        public bool OwnerError { get; set; }

        [DataMember]
        public List<AcwAdaptorSettings> Adaptors { get; set; }

        [DataMember]
        public string Notes { get; set; }

        [DataMember]
        public AcwClientId ClientId { get; set; }

        /// <summary>The id of the device this one is connected to; null when it is not.</summary>
        [DataMember]
        public string ConnectedTo { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
