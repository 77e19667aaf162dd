/*
 * Holds one network interface's identity and address settings, with each kind of address kept as a
 * list of strings. The First* properties give the single value the menu shows: the first list
 * entry, or "" when the list is empty. NetworkController copies these first values into its
 * editable properties when an interface is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Titan.Controllers
{
    public class NetworkInterfaceInformation
    {
        /// <summary>
        /// The lists start empty, so the First* getters return "" on a fresh instance instead of
        /// failing.
        /// </summary>
        List<string> defaultGateway = new List<string>();
        String settingID;
        public String SettingID
        {
            get { return settingID; }
            set { settingID = value; }
        }
        string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        string nicName;
        public string NICName
        {
            get { return nicName; }
            set { nicName = value; }
        }
        string macAddress;
        public string MACAddress
        {
            get { return macAddress; }
            set { macAddress = value; }
        }
        bool dhcpEnabled;
        public bool DHCPEnabled
        {
            get { return dhcpEnabled; }
            set { dhcpEnabled = value; }
        }
        /// <summary>
        /// The setter replaces the whole list, and FirstDefaultGateway reads whichever list is
        /// current.
        /// </summary>
        public List<string> DefaultGateway
        {
            get { return defaultGateway; }
            set { defaultGateway = value; }
        }
        public string FirstDefaultGateway
        {
            get
            {
                if (DefaultGateway.Count <= 0) return "";
                return DefaultGateway[0];
            }
        }
        List<string> dnsServer = new List<string>();
        public List<string> DnsServer
        {
            get { return dnsServer; }
            set { dnsServer = value; }
        }
        public string FirstDnsServer
        {
            get
            {
                if (DnsServer.Count <= 0) return "";
                return DnsServer[0];
            }
        }
        /// <summary>
        /// Used for menu item text, so an interface with no address shows "Disabled" where
        /// FirstIpAddress would give "".
        /// </summary>
        public string IpAddressName()
        {
            if (IpAddress.Count > 0) return IpAddress[0];
            return "Disabled";
        }
        List<string> ipAddress  =  new List<string>();
        public List<string> IpAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; }
        }
        public string FirstIpAddress
        {
            get 
            {
                if (IpAddress.Count <= 0) return "";
                return IpAddress[0];
            }
        }
        /// <summary>
        /// NetworkController compares FirstSubnetMask together with FirstIpAddress when deciding
        /// whether to save.
        /// </summary>
        List<string> subnetMask  =  new List<string>();
        public List<string> SubnetMask
        {
            get { return subnetMask; }
            set { subnetMask = value; }
        }
        public string FirstSubnetMask
        {
            get
            {
                if (SubnetMask.Count <= 0) return "";
                return SubnetMask[0];
            }
        }
    }
}
