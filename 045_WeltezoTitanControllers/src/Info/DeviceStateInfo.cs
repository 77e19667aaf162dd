using System.Collections.Generic;

using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Device state
    /// </summary>
    public class DeviceStateInfo : StateInfo
    {
        /// <summary>
        /// Creates a new instance of <see cref="DeviceStateInfo"/>.
        /// </summary>
        public DeviceStateInfo() 
        {
            // DeviceInfo and EndpointIds are never null on a new instance. DmxNodes stays null
            // until it is assigned.
            this.DeviceInfo = new AcwTitanNetDeviceInformation();
            // A set is used so that adding the same endpoint id twice keeps a single entry.
            this.EndpointIds = new HashSet<int>();
        }

        /// <summary>
        /// Stores the hardware device information for this  state.
        /// </summary>
        /// <value>The device information.</value>
        public AcwTitanNetDeviceInformation DeviceInfo { get; set; }

        /// <summary>
        /// Contains the Title|Titan network data endpoint id for the device.
        /// </summary>
        public HashSet<int> EndpointIds { get; set; }

        /// <summary>
        /// The DMX nodes for this device.
        /// </summary>
        public IEnumerable<DmxNodeInformation> DmxNodes { get; set; }
    }
}
