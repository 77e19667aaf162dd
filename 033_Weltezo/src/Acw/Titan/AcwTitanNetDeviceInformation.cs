using System;
using System.Collections.Generic;
using System.Linq;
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
    [KnownType(typeof(AcwTitanNetBackupServerInformation))]
    public class AcwTitanNetDeviceInformation : IExtensibleDataObject
    {
        /// <summary>Whether the device answered the last ping.</summary>
        public enum NodePingStatus
        {
            NotResponding,
            Responding
        }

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
            IsNetworkVisible = source.IsNetworkVisible;
            IsContactable = source.IsContactable;
            IsContactableThisSession = source.IsContactableThisSession;
            IsHealthy = source.IsHealthy;
            IsMatchingSoftwareVersion = source.IsMatchingSoftwareVersion;
            LastContactTime = source.LastContactTime;
            LastSyncClockTime = source.LastSyncClockTime;
            PingStatus = source.PingStatus;
            PingRoundTripTime = source.PingRoundTripTime;
            LogEntries = source.LogEntries;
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

        /// <summary>Whether the device is seen on the network.</summary>
        [DataMember]
        public bool IsNetworkVisible { get; set; }

        /// <summary>Whether the device can be reached now.</summary>
        [DataMember]
        public bool IsContactable { get; set; }

        /// <summary>Whether the device has been reached since this session started.</summary>
        [DataMember]
        public bool IsContactableThisSession { get; set; }

        [DataMember]
        public bool IsHealthy { get; set; }

        /// <summary>
        /// Whether the device runs a software version this console works with; set by the client
        /// after comparing versions, not sent.
        /// </summary>
        public bool IsMatchingSoftwareVersion { get; set; }

        [DataMember]
        public DateTime LastContactTime { get; set; }

        [DataMember]
        public DateTime LastSyncClockTime { get; set; }

        [DataMember]
        public NodePingStatus PingStatus { get; set; }

        [DataMember]
        public TimeSpan PingRoundTripTime { get; set; }

        /// <summary>The ids of the event log entries the device has raised.</summary>
        [DataMember]
        public List<Guid> LogEntries { get; set; }

        /// <summary>
        /// The kinds the hardware identifier names, which lists them split by ';' (for example
        /// "Media Engine;Titan Processing Node").
        /// </summary>
        public IEnumerable<string> GetHardwareIdentifiers()
        {
            return (HardwareIdentifier ?? string.Empty).Split(';').Select(s => s.Trim()).Where(s => s.Length > 0);
        }

        /// <summary>The name of the console type, or its number when the type has no name.</summary>
        public string GetConsoleTypeString()
        {
            return ((AcwDeskType)ConsoleType).ToString();
        }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
