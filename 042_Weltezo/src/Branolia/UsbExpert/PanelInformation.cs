/*
 * Describes one panel as the hub reports it: identity, roles, state, software, DMX ports, network
 * settings and sensor readings, plus the inherited routing fields. Roles and Status are written as
 * plain ints under the names RolesV2 and StatusV2. A masked copy of Roles is still written under
 * the old name Roles, so readers of that form see only the flags in the mask. ToString turns the
 * state flags into a readable label.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using System.Runtime.Serialization;
using Weltezo.Branolia.UsbExpert.Dmx;

namespace Weltezo.Branolia.UsbExpert
{
	[DataContract]
    [Serializable]
	class PanelInformation : UsbPanelItem
	{
		public PanelInformation()
		{
		}
		/// <summary>
		/// base(source) copies the routing fields first. EthernetAddress is copied deeply through
		/// the EthernetAddressInformation copy constructor, but DmxPorts is assigned by reference,
		/// so both objects share one port list. StartupComplete is not copied and stays false. A
		/// null EthernetAddress on the source makes Select throw.
		/// </summary>
		public PanelInformation(PanelInformation source)
			: base(source)
		{
			Index = source.Index;
			Name = source.Name;
			Description = source.Description;
			ProductId = source.ProductId;
			Roles = source.Roles;
			Status = source.Status;
			RevisionNumber = source.RevisionNumber;
			SoftwareVersion = source.SoftwareVersion;
			BootVersion = source.BootVersion;
			FirmwareUpdateSupported = source.FirmwareUpdateSupported;
			ChipRevision = source.ChipRevision;
			DmxPortCount = source.DmxPortCount;
			DmxPorts = source.DmxPorts;
			SerialNumber = source.SerialNumber;
			MACAddress = source.MACAddress;
			HasIpAddress = source.HasIpAddress;
			EthernetAddress = source.EthernetAddress.Select(item => new EthernetAddressInformation(item)).ToList();
			CANBusDevices = source.CANBusDevices;
			Temperature = source.Temperature;
			FanSpeed = source.FanSpeed;
			Clock = source.Clock;
		}

		#region Read/write properties (save in hub)

		private int index;
		[DataMember]
		[Category("Description")]
        public int Index { get { return index; } set { index = value; } }

		#endregion

		#region Read filters/write properties (save in hub)
		private string name = string.Empty;
		[DataMember]
		[Category("Description")]
		public string Name { get { return name; } set { name = value; } }

		private string description = string.Empty;
		[DataMember]
		[Category("Description")]
		public string Description { get { return description; } set { description = value; } }

		/// <summary>
		/// Has no DataMember of its own; it is serialized only through the two proxy properties
		/// below.
		/// </summary>
		private PanelRoles roles;
		[Category("Description")]
		public PanelRoles Roles { get { return roles; } set { roles = value; } }

        [Obsolete]
        [Browsable(false)]
        [DataMember(Name="Roles")]
        PanelRoles Roles_CompatabilityV6_6 { 
            // The getter keeps only the listed flag bits, so any other bits in roles are left out
            // of the Roles member. The setter ignores what it reads, so on deserialization Roles
            // is set from RolesV2 alone, and data that holds only Roles leaves it at its default.
            get { return roles & (
            PanelRoles.Service
                | PanelRoles.Fader
                | PanelRoles.MotorFader
                | PanelRoles.Key
                | PanelRoles.Led
                | PanelRoles.Wheel
                | PanelRoles.Screen
                | PanelRoles.Dmx
                | PanelRoles.Midi
                | PanelRoles.Ups
                | PanelRoles.Timecode
                | PanelRoles.Edid
                | PanelRoles.Lamp
                | PanelRoles.Audio
                | PanelRoles.Display
                | PanelRoles.Switch
            ); }
            set { ;}
        }
        [Browsable(false)]
        [DataMember(Name = "RolesV2")]
        public int Roles_SerializeAsInt { get { return (int)Roles; } set { Roles = (PanelRoles)value; } }

		private int productId;
		[DataMember]
		[Category("Description")]
        public int ProductId { get { return productId; } set { productId = value; } }

		private int revisionNumber;
		[DataMember]
		[Category("Description")]
        public int RevisionNumber { get { return revisionNumber; } set { revisionNumber = value; } }

		/// <summary>
		/// Serialized only through StatusV2 as an int, not under its own name.
		/// </summary>
		private PanelState status;
		[Category("State")]
		public PanelState Status { get { return status; } set { status = value; } }

        [Browsable(false)]
        [DataMember(Name = "StatusV2")]
        public int Status_SerializeAsInt { get { return (int)Status; } set { Status = (PanelState)value; } }

		private string softwareVersion = string.Empty;
		[DataMember]
		[Category("Software")]
		public string SoftwareVersion { get { return softwareVersion; } set { softwareVersion = value; } }

		private string bootVersion = string.Empty;
		[DataMember]
		[Category("Software")]
		public string BootVersion { get { return bootVersion; } set { bootVersion = value; } }

		private int chipRevision;
		[DataMember]
		[Category("Software")]
		public int ChipRevision { get { return chipRevision; } set { chipRevision = value; } }

		private bool firmwareUpdateSupported = true;
		[DataMember]
		[Category("Software")]
		public bool FirmwareUpdateSupported { get { return firmwareUpdateSupported; } set { firmwareUpdateSupported = value; } }

		private int dmxPortCount;
		/// <summary>
		/// The count is written under the wire name DmxPorts while the list uses DmxPortList.
		/// Renaming either one breaks reading of existing data.
		/// </summary>
		[DataMember(Name="DmxPorts")]
		[Category("Dmx")]
		public int DmxPortCount { get { return dmxPortCount; } set { dmxPortCount = value; } }

		/// <summary>
		/// Null until set, unlike the ethernet list, so readers must check it.
		/// </summary>
		private List<DmxPortInformation> dmxPorts;
		[DataMember(Name="DmxPortList")]
		[Category("Dmx")]
		public List<DmxPortInformation> DmxPorts { get { return dmxPorts; } set { dmxPorts = value; } }

		private string serialNumber = string.Empty;
		[DataMember]
		[Category("Description")]
		public string SerialNumber { get { return serialNumber; } set { serialNumber = value; } }

		private string macAddress = string.Empty;
		[DataMember]
		[Category("Description")]
		public string MACAddress { get { return macAddress; } set { macAddress = value; } }

		private bool hasIpAddress;
		[DataMember]
		[Browsable(false)]
		public bool HasIpAddress { get { return hasIpAddress; } set { hasIpAddress = value; } }

		private List<EthernetAddressInformation> ethernetAddress = new List<EthernetAddressInformation>();
		[DataMember(Name="EthernetAddressV2")]
		[DisplayName("	Ethernet Address")]
		[Category("IPv4")]
		public List<EthernetAddressInformation> EthernetAddress { get { return ethernetAddress; } set { ethernetAddress = value; } }

		private int canBusDevices;
		[DataMember]
		[Category("State")]
		public int CANBusDevices { get { return canBusDevices; } set { canBusDevices = value; } }

		private int temperature;
		[DataMember]
		[Category("State")]
		public int Temperature { get { return temperature; } set { temperature = value; } }

		private int fanSpeed;
		[DataMember]
		[Category("State")]
		public int FanSpeed { get { return fanSpeed; } set { fanSpeed = value; } }

        private TimeSpan clock = TimeSpan.Zero;
        [DataMember]
		[Category("State")]
        public TimeSpan Clock { get { return clock; } set { clock = value; } }
        #endregion

		[DataMember]
		[Browsable(false)]
		public bool StartupComplete { get; set; }

		public override string ToString()
		{
			// Suffixes are appended in a fixed order. For example, Name "Fader" with Index 3 and
			// the Error and BootMode flags set gives "Fader 3 (Error) (Boot Mode)".
			string valueString = Name + " " + Index;

			if ((this.Status & PanelState.Error) != 0)
				valueString += " (Error)";
			if ((this.Status & PanelState.NotResponding) != 0)
				valueString += " (Not Responding)";
			if ((this.Status & PanelState.Unattached) != 0)
				valueString += " (Unattached)";
			if ((this.Status & PanelState.BootMode) != 0)
				valueString += " (Boot Mode)";

			return valueString;
		}
	}
}
