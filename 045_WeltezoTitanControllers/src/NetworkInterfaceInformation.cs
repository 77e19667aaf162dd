namespace Weltezo.Titan.Controllers
{
    using System.Collections.Generic;
    /// <summary>
    /// Snapshot of one adapter's WMI configuration. The lists start empty, so the First accessors
    /// and IpAddressName never fail unless a setter stores null.
    /// </summary>
    public class NetworkInterfaceInformation
    {
        private string settingID;
        public string SettingID
        {
            get { return this.settingID; }
            set { this.settingID = value; }
        }

        private string name;
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        private string nicName;
        public string NICName
        {
            get { return nicName; }
            set { nicName = value; }
        }

        private string macAddress;
        public string MACAddress
        {
            get { return this.macAddress; }
            set { this.macAddress = value; }
        }

        private bool dhcpEnabled;
        public bool DHCPEnabled
        {
            get { return this.dhcpEnabled; }
            set { this.dhcpEnabled = value; }
        }

        /// <summary>
		/// Default Gateways
		/// </summary>
		private List<string> defaultGateway = new List<string>();

		/// <summary>
		/// Default Gateways
		/// </summary>
		public List<string> DefaultGateway
		{
			get { return this.defaultGateway; }
			set { this.defaultGateway = value; }
		}

		/// <summary>
		/// The first default gateway entry.
		/// </summary>
		public string FirstDefaultGateway
		{
			// Returns "" for an empty list, which SelectedInterface copies straight into the edit
			// fields.
			get { return (this.DefaultGateway.Count > 0) ? this.DefaultGateway[0] : ""; }
		}

		/// <summary>
		/// DNS Servers
		/// </summary>
		private List<string> dnsServer = new List<string>();

		/// <summary>
		/// DNS Servers
		/// </summary>
		public List<string> DnsServer
		{
			get { return this.dnsServer; }
			set { this.dnsServer = value; }
		}

		/// <summary>
		/// The first DNS server entry.
		/// </summary>
		public string FirstDnsServer
		{
			get { return (this.DnsServer.Count > 0) ? this.DnsServer[0] : ""; }
		}

        public string IpAddressName()
        {
            if (this.IpAddress.Count > 0)
            {
                return this.IpAddress[0];
            }
            // Display text for an adapter with no address, shown as the second line of its menu
            // item.
            return "Disabled";
        }

		/// <summary>
		/// The IpAdress of this interface
		/// </summary>
		private List<string> ipAddress = new List<string>();

		/// <summary>
		/// The IpAdress of this interface
		/// </summary>
		public List<string> IpAddress
		{
			get { return this.ipAddress; }
			set { this.ipAddress = value; }
		}

		/// <summary>
		/// The first ip address entry.
		/// </summary>
		public string FirstIpAddress
		{
			// An adapter with no address yields "", so saving any non-empty address counts as a
			// change.
			get { return (this.IpAddress.Count > 0) ? this.IpAddress[0] : ""; }
		}

		/// <summary>
		/// Subnet Masks
		/// </summary>
		private List<string> subnetMask = new List<string>();

		/// <summary>
		/// Subnet Masks
		/// </summary>
		public List<string> SubnetMask
		{
			get { return this.subnetMask; }
			set { this.subnetMask = value; }
		}

		/// <summary>
		/// The first subnet  masks entry.
		/// </summary>
		public string FirstSubnetMask
		{
			get { return (this.SubnetMask.Count > 0) ? this.SubnetMask[0] : ""; }
		}
    }
}
