using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.Serialization;

namespace Weltezo.Acw.UsbExpert
{
	[DataContract]
	public class EthernetAddressInformation : IExtensibleDataObject
	{
		#region Variables

		private ExtensionDataObject extensionData;

		private Int32 index = 0;
		private Boolean dhcpEnabled = false;
		/// <summary>
		/// Defaults are the broadcast address for IP and mask and any address for the gateway until
		/// set.
		/// </summary>
		private IPAddress ipAddress = IPAddress.Broadcast;
		private IPAddress subnetMask = IPAddress.Broadcast;
		private IPAddress gatewayAddress = IPAddress.Any;

		#endregion

		public EthernetAddressInformation()
		{ }

		/// <summary>
		/// IPAddress instances are shared with the source, not cloned.
		/// </summary>
		public EthernetAddressInformation(EthernetAddressInformation source)
		{
			// Index is read through the property while the other fields are read directly; both
			// give the same values.
			this.index = source.Index;
			this.dhcpEnabled = source.dhcpEnabled;
			this.ipAddress = source.ipAddress;
			this.subnetMask = source.subnetMask;
			this.gatewayAddress = source.gatewayAddress;
		}

		public override string ToString()
		{
			return "Ethernet " + this.Index;
		}

		public ExtensionDataObject ExtensionData
		{
			get { return this.extensionData; }
			set { this.extensionData = value; }
		}

		#region Serialization

		[DataMember]
		[DisplayName("\tIndex")]
		[Category("IPv4")]
		public Int32 Index
		{
			get { return this.index; }
			set { this.index = value; }
		}

		[DataMember]
		[DisplayName("\tDHCP")]
		[Category("IPv4")]
		public Boolean DHCPEnabled
		{
			get { return this.dhcpEnabled; }
			set { this.dhcpEnabled = value; }
		}

		[DataMember]
		[DisplayName("\tIP Address")]
		[Category("IPv4")]
		public IPAddress IpAddress
		{
			get { return this.ipAddress; }
			set { this.ipAddress = value; }
		}

		[DataMember]
		[DisplayName("\tSubnet Mask")]
		[Category("IPv4")]
		public IPAddress SubnetMask
		{
			get { return this.subnetMask; }
			set { this.subnetMask = value; }
		}

		[DataMember]
		[DisplayName("Gateway Address")]
		[Category("IPv4")]
		public IPAddress GatewayAddress
		{
			get { return this.gatewayAddress; }
			set { this.gatewayAddress = value; }
		}

		#endregion
	}
}
