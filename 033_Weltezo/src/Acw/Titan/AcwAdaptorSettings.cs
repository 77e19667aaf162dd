/*
 * Holds a serializable snapshot of one network adaptor's identity, addresses and status, passed as
 * a data contract. The IP address and subnet mask are stored as raw byte arrays under the contract
 * names "IpAddressV2" and "SubnetMaskV2", and the MAC as a public byte array. The IPAddress and
 * PhysicalAddress properties convert to and from those bytes on every get and set. The copy
 * constructor and Clone rebuild each address object from its bytes instead of reusing the source's
 * instances, and members the contract does not declare are kept in ExtensionData.
 */
using System;
using System.Runtime.Serialization;
using System.Net.NetworkInformation;
using System.Net;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Describes a network adaptor
    /// </summary>
    [DataContract]
    public class AcwAdaptorSettings : IExtensibleDataObject
    {
        #region - Public Constructors -

        public AcwAdaptorSettings()
        {
        }

        /// <summary>
        /// Copy constructor; a null source leaves every member at its default, the same as the
        /// parameterless constructor.
        /// </summary>
        public AcwAdaptorSettings(AcwAdaptorSettings source)
        {
            if (source != null)
            {
                this.Description = source.Description;
                this.DuplicateAddressDetectionState = source.DuplicateAddressDetectionState;
                this.Id = source.Id;
                this.InterfaceId = source.InterfaceId;

                // Each address is copied only when present, so a missing address stays null in the
                // copy instead of being built from null.
                if (source.IpAddress != null)
                {
                    this.IpAddress = new IPAddress(source.IpAddress.GetAddressBytes());
                }

                this.Name = source.Name;

                // The MAC is read through PhysicalAddress and stored back as bytes in MacAddress.
                if (source.PhysicalAddress != null)
                {
                    this.MacAddress = source.PhysicalAddress.GetAddressBytes();
                }

                if (source.SubnetMask != null)
                {
                    this.SubnetMask = new IPAddress(source.SubnetMask.GetAddressBytes());
                }

                this.OperationalStatus = source.OperationalStatus;
                this.IsWireless = source.IsWireless;
            }
        }

        /// <summary>
        /// Delegates to the copy constructor, so it copies exactly the members listed there;
        /// ExtensionData is not among them.
        /// </summary>
        public AcwAdaptorSettings Clone()
        {
            return new AcwAdaptorSettings(this);
        }

        #endregion

        /// <summary>
        /// The IpAddress property is not a data member, so only these bytes are serialized; an IPv4
        /// address gives 4 bytes and an IPv6 address 16.
        /// </summary>
        [DataMember(Name = "IpAddressV2")]
        private byte[] ipAddressBytes;

        /// <summary>
        /// Each get builds a new IPAddress from the stored bytes; setting null clears the bytes, so
        /// the getter returns null again.
        /// </summary>
        public IPAddress IpAddress
        {
            get
            {
                if (ipAddressBytes != null)
                {
                    return new IPAddress(ipAddressBytes);
                }

                return null;
            }

            set
            {
                ipAddressBytes = value?.GetAddressBytes();
            }
        }

        /// <summary>
        /// Same byte-backed pattern as ipAddressBytes, serialized as "SubnetMaskV2".
        /// </summary>
        [DataMember(Name = "SubnetMaskV2")]
        private byte[] subnetMaskBytes;

        public IPAddress SubnetMask
        {
            get
            {
                if (subnetMaskBytes != null)
                {
                    return new IPAddress(subnetMaskBytes);
                }

                return null;
            }

            set
            {
                subnetMaskBytes = value?.GetAddressBytes();
            }
        }

        /// <summary>
        /// The serialized form of the MAC; PhysicalAddress below wraps these bytes.
        /// </summary>
        [DataMember]
        public byte[] MacAddress { get; set; }

        /// <summary>
        /// Get or Set the current MAC or 'Physical Address' for the adaptor.
        /// <b>Can be null!</b>
        /// </summary>
        public PhysicalAddress PhysicalAddress
        {
            // Returns a new PhysicalAddress over the current bytes on each call, or null when no
            // MAC is set.
            get
            {
                if (MacAddress != null)
                {
                    return new System.Net.NetworkInformation.PhysicalAddress(MacAddress);
                }

                return null;
            }

            set
            {
                MacAddress = value == null ? null : value.GetAddressBytes();
            }
        }

        #region - Overrides -

        /// <summary>
        /// Gives "MAC IP"; a null address is formatted as an empty string, leaving just the
        /// separating space.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}", PhysicalAddress, IpAddress);
        }

        #endregion

        #region - DataMembers -

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string InterfaceId { get; set; }

        [DataMember]
        public DuplicateAddressDetectionState DuplicateAddressDetectionState { get; set; }

        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public OperationalStatus OperationalStatus { get; set; }

        [DataMember]
        public bool IsWireless { get; set; }

        #endregion

        #region - IExtensibleDataObject -

        /// <summary>
        /// The data-contract serializer reaches this field through the ExtensionData property.
        /// </summary>
        [NonSerialized]
        private ExtensionDataObject extensionData;
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get { return extensionData; }
            set { extensionData = value; }
        }

        #endregion
    }
}
