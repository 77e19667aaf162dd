/*
 * Holds one numbered interface's IPv4 settings (DHCP flag, address, subnet mask and gateway) as a
 * data contract. Its attributes also place these settings in a property grid under the IPv4
 * category. It implements IExtensibleDataObject, so members this class does not declare survive a
 * read-then-write round trip.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.Serialization;

namespace Weltezo.Branolia.UsbExpert
{
    [DataContractAttribute]
    class EthernetAddressInformation : IExtensibleDataObject
    {
        /// <summary>
        /// Constructors
        /// </summary>
        public EthernetAddressInformation()
        {
        }
        /// <summary>
        /// Copies the five settings. The IPAddress objects are shared with the source rather than
        /// cloned, and ExtensionData is left null.
        /// </summary>
        public EthernetAddressInformation(EthernetAddressInformation source)
        {
            index = source.index;
            dhcpEnabled = source.dhcpEnabled;
            ipAddress = source.ipAddress;
            subnetMask = source.subnetMask;
            gatewayAddress = source.gatewayAddress;
        }

        public override string ToString()
        {
            // For example, Index 2 gives "Ethernet 2".
            return "Ethernet " + this.Index;
        }

        #region IExtensibleDataObject

        /// <summary>
        /// On read, the serializer fills this with members it found but this class does not
        /// declare, and it writes them back on the next write.
        /// </summary>
        ExtensionDataObject extensionData;
        public ExtensionDataObject ExtensionData { get { return extensionData; } set { extensionData = value; } }

        #endregion

        private int index;
        [DisplayName("	Index")]
        [Category("IPv4")]
        [DataMember]
        public int Index { get { return index; } set { index = value; } }

        private bool dhcpEnabled;
        [DisplayName("	DHCP")]
        [Category("IPv4")]
        [DataMember]
        public bool DHCPEnabled { get { return dhcpEnabled; } set { dhcpEnabled = value; } }

        private IPAddress ipAddress = IPAddress.Broadcast;
        [DisplayName("	IP Address")]
        [Category("IPv4")]
        [DataMember]
        public IPAddress IpAddress { get { return ipAddress; } set { ipAddress = value; } }

        private IPAddress subnetMask = IPAddress.Broadcast;
        [DisplayName("	Subnet Mask")]
        [Category("IPv4")]
        [DataMember]
        public IPAddress SubnetMask { get { return subnetMask; } set { subnetMask = value; } }

        private IPAddress gatewayAddress = IPAddress.Any;
        [DisplayName("Gateway Address")]  
        [Category("IPv4")]
        [DataMember]
        public IPAddress GatewayAddress { get { return gatewayAddress; } set { gatewayAddress = value; } }
    }
}
