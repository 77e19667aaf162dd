/*
 * State info for one device: its network device information, its endpoint ids and its DMX nodes.
 * The constructor supplies empty device information and an empty endpoint set, while DmxNodes
 * stays null until assigned.
 */
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Interfaces.Titan;

namespace Weltezo.Titan.Controllers.Info
{
    public class DeviceStateInfo : StateInfo
    {
        public DeviceStateInfo()
        {

            DeviceInfo = new AcwTitanNetDeviceInformation();
            EndpointIds = new HashSet<int>();
        }

        public AcwTitanNetDeviceInformation DeviceInfo
        {
            get;
            set;
        }

        public HashSet<int> EndpointIds
        {
            get;
            set;
        }

        public IEnumerable<DmxNodeInformation> DmxNodes { get; set; }
    }
}
