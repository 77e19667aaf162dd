/*
 * Serializable snapshot of a network adapter: its addresses, names, ids, operational state and
 * wireless flag. The copy constructor, which Clone uses, rebuilds the IP address, subnet mask and
 * MAC bytes from GetAddressBytes instead of sharing the source objects. All other members are
 * assigned directly. PhysicalAddress is not a data member. It is a view over the MacAddress byte
 * array, so only the raw bytes are serialized.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;

namespace Weltezo.Branolia.Titan
{
    [DataContract]
    public class BranoliaAdaptorSettings : IExtensibleDataObject
    {
        public BranoliaAdaptorSettings()
        {
        }

        public BranoliaAdaptorSettings(BranoliaAdaptorSettings source)
        {
            // A null source leaves every member at its default, the same result as the
            // parameterless constructor.
            if (source != null)
            {
                Description = source.Description;
                DuplicateAddressDetectionState = source.DuplicateAddressDetectionState;
                Id = source.Id;
                InterfaceId = source.InterfaceId;
                // Null addresses stay null in the copy, because each one is rebuilt only when
                // present.
                if (source.IpAddress != null)
                    IpAddress = new IPAddress(source.IpAddress.GetAddressBytes());
                Name = source.Name;
                if (source.PhysicalAddress != null)
                    MacAddress = source.PhysicalAddress.GetAddressBytes();
                if (source.SubnetMask != null)
                    SubnetMask = new IPAddress(source.SubnetMask.GetAddressBytes());
                OperationalStatus = source.OperationalStatus;
                IsWireless = source.IsWireless;
            }
        }

        public BranoliaAdaptorSettings Clone()
        {
            return new BranoliaAdaptorSettings(this);
        }

        #region Serialized Data Members

        [DataMember]
        public IPAddress IpAddress { get; set; }

        [DataMember]
        public IPAddress SubnetMask { get; set; }

        [DataMember]
        public byte[] MacAddress { get; set; }

        public PhysicalAddress PhysicalAddress
        {
            get
            {
                // Each read wraps the stored bytes in a new PhysicalAddress. It returns null when
                // no MAC is set.
                if (MacAddress != null)
                    return new PhysicalAddress(MacAddress);
                return null;
            }
            set
            {
                // Assigning null clears the stored bytes. Any other value is stored as its address
                // bytes.
                MacAddress = value == null ? null : value.GetAddressBytes();
            }
        }

        #endregion Serialized Data Members

        public override string ToString()
        {
            // A null address formats as empty, so an adapter with neither address prints a single
            // space.
            return string.Format("{0} {1}",
                PhysicalAddress, IpAddress);
        }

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

        #region IExtensibleDataObject Members

        /// <summary>
        /// Keeps members unknown to this contract across a round trip.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        #endregion IExtensibleDataObject Members
    }
}
