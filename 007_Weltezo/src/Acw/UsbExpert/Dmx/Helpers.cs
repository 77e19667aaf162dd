/*
 * Data contracts for a DMX port's state and for an RDM device found during discovery, both built
 * on UsbPanelItem for their panel and item ids.
 */
namespace Weltezo.Acw.UsbExpert.Dmx
{
    using System;
    using System.ServiceModel;
    using Microsoft.Win32;
    using System.Runtime.Serialization;
    using System.ComponentModel;

    [DataContract]
    public class DmxPortInformation : UsbPanelItem
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int Index { get; set; }
        /// <summary>
        /// Not a data member itself; it crosses the wire as an integer through
        /// Direction_SerializeAsInt.
        /// </summary>
        public PortDirections Direction { get; set; }
        /// <summary>
        /// Serialised as a plain int under the name DirectionV2 and cast back to PortDirections on
        /// set. Browsable(false) keeps it out of property grids.
        /// </summary>
        [DataMember(Name = "DirectionV2")]
        [Browsable(false)]
        public int Direction_SerializeAsInt { get { return (int)Direction; } set { Direction = (PortDirections)value; } }
        [DataMember]
        public bool IdentifyOn { get; set; }
        [DataMember]
        public bool PortError { get; set; }
        [DataMember]
        public bool RdmEnabled { get; set; }
        [DataMember]
        public bool RdmDiscoveryActive { get; set; }

        /// <summary>
        /// Labels the port by ItemId, not by Index or Name.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Port {0}", ItemId);
        }
    }

    /// <summary>
    /// Holds the manufacturer id and device id reported for one RDM device.
    /// </summary>
    [DataContract]
    public class RdmDeviceValue : UsbPanelItem
    {
        UInt16 rdmDeviceManufacturer;
        UInt32 rdmDeviceId;

        [DataMember]
        public UInt16 RdmDeviceManufacturer
        {
            get
            {
                return rdmDeviceManufacturer;
            }
            set
            {
                rdmDeviceManufacturer = value;
            }
        }

        [DataMember]
        public UInt32 RdmDeviceId
        {
            get
            {
                return rdmDeviceId;
            }
            set
            {
                rdmDeviceId = value;
            }
        }

    }

}
