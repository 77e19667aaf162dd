/*
 * Data contract describing one panel as reported at runtime: identity, capabilities, firmware, DMX
 * ports, network addresses and health readings. The panel and item ids, timestamp and signing
 * token come from UsbPanelItem. Roles and Status travel as ints under "RolesV2" and "StatusV2". A
 * masked copy of the roles is also written under the older "Roles" name. The copy constructor
 * gives the copy its own list of Ethernet entries but shares the DMX port list.
 */
using Weltezo.Acw.UsbExpert.Dmx;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Weltezo.Acw.UsbExpert
{
	/// <summary>
	/// Represents a reported panel at runtime.
	/// </summary>
	[Serializable()]
	[DataContract]
	public class PanelInformation : UsbPanelItem
	{
		/// <summary>
		/// DataContractSerializer does not run constructors or field initializers. On a
		/// deserialized object, a member missing from the message is therefore null or zero rather
		/// than these defaults.
		/// </summary>
		string name = string.Empty;
		string description = string.Empty;

		int index = 0;

		PanelRoles roles;

		int productId = 0;

		int revisionNumber = 0;

		string softwareVersion = string.Empty;
		string bootVersion = string.Empty;
		/// <summary>
		/// Defaults to true for objects built in code.
		/// </summary>
		bool firmwareUpdateSupported = true;


		int chipRevision = 0;

		PanelState status;

		int dmxPortCount = 0;
		/// <summary>
		/// Null until set; nothing here creates the list.
		/// </summary>
		List<DmxPortInformation> dmxPorts;

		string serialNumber = string.Empty;
		string macAddress = string.Empty;
		bool hasIpAddress = false;

		List<EthernetAddressInformation> ethernetAddress = new List<EthernetAddressInformation>();

		int canBusDevices = 0;

		int temperature = 0;

		int fanSpeed = 0;

		TimeSpan clock = TimeSpan.Zero;
		bool startupComplete;
		public PanelInformation()
		{ }

		/// <summary>
		/// source.EthernetAddress must not be null, because Select throws on null. DmxPorts is
		/// copied by reference, so both objects share one list. StartupComplete is not copied and
		/// stays false.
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

		#region serialize

		/// <summary>
		/// Index of this panel, also known as the Handle.
		/// </summary>
		[Category("Description"),
		DataMember]
		public int Index
		{

			get { return index; }
			set { index = value; }
		}






		/// <summary>
		/// Short name of the panel.
		/// </summary>
		[
		Category("Description"),
		DataMember]
		public string Name
		{
			set { name = value; }
			get { return name; }
		}

		/// <summary>
		/// Long description of the panel.
		/// </summary>
		[
		Category("Description"),
		DataMember]
		public string Description
		{
			set { description = value; }
			get { return description; }
		}



		/// <summary>
		/// Representation of the capabilities of the panel.
		/// </summary>
		[Category("Description")]
		public PanelRoles Roles
		{
			set { roles = value; }
			get { return roles; }
		}


		[Obsolete]
		[DataMember(Name = "Roles")]
		[Browsable(false)]
		PanelRoles Roles_CompatabilityV6_6
		{
			get
			{
				// Only the listed flags go out under "Roles", so readers of that older member
				// never see other flags. The setter ignores incoming data, and on read the value
				// comes only from RolesV2.
				return this.roles & (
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
					);

			}
			set
			{
				//do nothing - for serialization only
			}
		}

		[DataMember(Name = "RolesV2")]
		[Browsable(false)]
		public int Roles_SerializeAsInt
		{
			get
			{
				// The whole flag set as an int, including flags that the masked member drops.
				return (int)Roles;
			}
			set
			{
				Roles = (PanelRoles)value;
			}
		}

		/// <summary>
		/// The appliction specific ID assigned to the type of panel.
		/// </summary>
		[DataMember,
		Category("Description")]
		public int ProductId
		{
			set { productId = value; }
			get { return productId; }
		}

		/// <summary>
		/// The product version.
		/// </summary>
		[DataMember,
		Category("Description")]
		public int RevisionNumber
		{
			set { revisionNumber = value; }
			get { return revisionNumber; }
		}

		[Category("State")]
		public PanelState Status
		{
			set { status = value; }
			get { return status; }
		}

		/// <summary>
		/// Status has no older wire member; this int is its only serialized form.
		/// </summary>
		[DataMember(Name = "StatusV2")]
		[Browsable(false)]
		public int Status_SerializeAsInt
		{
			get
			{
				return (int)Status;
			}
			set
			{
				Status = (PanelState)value;
			}
		}

		/// <summary>
		/// Gets/sets the software version of the panel.
		/// </summary>	
		[Category("Software"),
		DataMember]
		public string SoftwareVersion
		{
			set { softwareVersion = value; }
			get { return softwareVersion; }
		}

		[Category("Software"),
		DataMember]
		public string BootVersion
		{
			set { bootVersion = value; }
			get { return bootVersion; }
		}


		[Category("Software"),
		DataMember]
		public int ChipRevision
		{
			set { chipRevision = value; }
			get { return chipRevision; }
		}


		/// <summary>
		/// Gets/sets a value indicating whether firmware reprogramming is supported.
		/// </summary>
		[Category("Software"),
		DataMember]
		public Boolean FirmwareUpdateSupported
		{
			set { firmwareUpdateSupported = value; }
			get { return firmwareUpdateSupported; }
		}





		/// <summary>
		/// On the wire the count is called "DmxPorts" and the list "DmxPortList". Renaming either
		/// changes the data contract that other programs read.
		/// </summary>
		[Category("Dmx"),
		DataMember(Name = "DmxPorts")]
		public int DmxPortCount
		{
			get { return dmxPortCount; }
			set { dmxPortCount = value; }
		}


		[Category("Dmx"),
		DataMember(Name = "DmxPortList")]
		public List<DmxPortInformation> DmxPorts
		{
			get { return dmxPorts; }
			set { dmxPorts = value; }
		}




		[DataMember,
		Category("Description")]
		public string SerialNumber
		{
			set { serialNumber = value; }
			get { return serialNumber; }
		}

		[DataMember,
		Category("Description")]
		public string MACAddress
		{
			set { macAddress = value; }
			get { return macAddress; }
		}

		[Browsable(false)]
		[DataMember]
		public Boolean HasIpAddress
		{
			set { hasIpAddress = value; }
			get { return hasIpAddress; }
		}

		/// <summary>
		/// Each entry is one interface; the copy constructor duplicates every entry.
		/// </summary>
		[Category("IPv4"),
		DisplayName("\tEthernet Address"),
		DataMember(Name = "EthernetAddressV2")]
		public List<EthernetAddressInformation> EthernetAddress
		{
			get { return this.ethernetAddress; }
			set { this.ethernetAddress = value; }
		}



		[DataMember,
		Category("State")]
		public int CANBusDevices
		{
			set { canBusDevices = value; }
			get { return canBusDevices; }
		}



		[DataMember,
		Category("State")]
		public int Temperature
		{
			set { temperature = value; }
			get { return temperature; }
		}

		[DataMember,
		Category("State")]
		public int FanSpeed
		{
			set { fanSpeed = value; }
			get { return fanSpeed; }
		}

		[DataMember,
		Category("State")]
		public TimeSpan Clock
		{
			set { clock = value; }
			get { return clock; }
		}


		/// <summary>
		/// Gets/sets a value indicating whether the panel has completed its startup.
		/// </summary>
		[DataMember]
		[Browsable(false)]
		public bool StartupComplete
		{
			set { startupComplete = value; }
			get { return startupComplete; }
		}
		#endregion
		public override string ToString()
		{
			string result = Name + " " + Index.ToString();
			// Each flag is tested on its own, so several suffixes can appear. Example: Name
			// "Fader", Index 3 and Status Error|BootMode give "Fader 3 (Error) (Boot Mode)".
			if ((Status & PanelState.Error) != 0)
			{
				result += " (Error)";
			}
			if ((Status & PanelState.NotResponding) != 0)
			{
				result += " (Not Responding)";
			}
			if ((Status & PanelState.Unattached) != 0)
			{
				result += " (Unattached)";
			}
			if ((Status & PanelState.BootMode) != 0)
			{
				result += " (Boot Mode)";
			}

			return result;
		}
	}
}
