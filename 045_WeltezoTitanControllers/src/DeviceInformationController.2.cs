/*
 * Keeps one DeviceStateInfo per device id in the inherited info map and registers itself under
 * "Devices.Controller" as the menu provider for devices. Bulk network data arrives through
 * UpdateDeviceInfo, which swaps in each device's whole information object. The individual setters
 * each change one field and raise OnUpdated only when the value actually changes. Lookups work by
 * device id or by client id. A client-id lookup that misses locally can ask the connected hub
 * through Session and add the device it finds.
 */
using System.Collections.Generic;
using System.Linq;
using Weltezo.Menus;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("Devices")]
    public class DeviceInformationController : InfoController<string>, ITitanController, System.IDisposable
    {
        /// <summary>
        /// Registration runs in the constructor, so a controller is published to the provider as
        /// soon as it exists.
        /// </summary>
        public DeviceInformationController()
            : base(true)
        {
            RegisterInterfaces();
        }

        /// <summary>
        /// The nested initializer has no "new", so it sets Id on the DeviceInfo object that
        /// DeviceStateInfo already holds rather than replacing that object.
        /// </summary>
        protected override StateInfo CreateInfoItem(string id)
        {
            return new DeviceStateInfo() { DeviceInfo = { Id = id } };
        }

        /// <summary>
        /// Every device item needs an id, so only the id-taking overload may create items.
        /// </summary>
        protected override StateInfo CreateInfoItem()
        {
            throw new System.NotSupportedException("Use the other CreateInfoItem call");
        }

        protected override void UpdateInfoItemMarshalled(string id, StateInfo info)
        {
        }

        public override string XmlNodeName
        {
            get { return "deviceInformationController"; }
        }

        public override void RegisterInterfaces()
        {
            Provider.RegisterProperty("Devices.Controller", this);
            Provider.RegisterProvider(this);
        }


        public void SetDeviceLegend(string id, string legend)
        {
            // This and the following setters compare first, so writing the same value again raises
            // no update.
            var deviceInfo = GetInfoItem(id) as DeviceStateInfo;
            if(deviceInfo.DeviceInfo.Legend != legend)
            {
                deviceInfo.DeviceInfo.Legend = legend;
                deviceInfo.OnUpdated();
            }
        }

        public void SetManufacturerLabel(string id, string label)
        {
            var deviceInfo = GetInfoItem(id) as DeviceStateInfo;
            if (deviceInfo.DeviceInfo.Notes != label)
            {
                deviceInfo.DeviceInfo.Notes = label;
                deviceInfo.OnUpdated();
            }
        }

        public void AddDmxOutput(string id, int endpointId)
        {
            var deviceInfo = GetInfoItem(id) as DeviceStateInfo;
            // The boolean result of Add decides the notification: an endpoint id that is already
            // present raises no update.
            if (deviceInfo.EndpointIds.Add(endpointId))
            {
                deviceInfo.OnUpdated();
            }
        }

        public void SetDmxNodeInformation(string id, IEnumerable<DmxNodeInformation> nodeInfo)
        {
            var deviceInfo = GetInfoItem(id) as DeviceStateInfo;
            // This is a reference comparison. A new sequence with the same nodes still counts as a
            // change, and a sequence mutated in place does not.
            if(deviceInfo.DmxNodes != nodeInfo)
            {
                deviceInfo.DmxNodes = nodeInfo;
                deviceInfo.OnUpdated();
            }
        }

        public IEnumerable<DeviceStateInfo> GetAllDevices()
        {
            // Copies the current values into a new list, so callers can iterate without seeing
            // later map changes.
            return infoMap.Values.Cast<DeviceStateInfo>().ToList();
        }

        internal void UpdateDeviceInfo(IEnumerable<AcwTitanNetDeviceInformation> enumerable)
        {
            // Holds itemMapLock for the whole batch so the incoming devices are applied as one
            // unit.
            lock (itemMapLock)
            {
                foreach (var device in enumerable)
                {
                    var info = GetInfoItem(device.Id) as DeviceStateInfo;
                    // Replaces the whole information object, so legend or notes set earlier
                    // through SetDeviceLegend or SetManufacturerLabel give way to the incoming
                    // data.
                    info.DeviceInfo = device;
                    info.OnUpdated();
                }
            }
        }

        public DeviceStateInfo GetDeviceInfo(string deviceId)
        {
            return GetInfoItem(deviceId) as DeviceStateInfo;
        }

        public DeviceStateInfo GetDeviceInfoFromClientId(AcwClientId clientId)
        {
            // Searches locally first. Items whose DeviceInfo is null are skipped.
            foreach (var devInfo in GetAllDevices())
            {
                if (devInfo.DeviceInfo != null && devInfo.DeviceInfo.ClientId == clientId)
                    return GetDeviceInfo(devInfo.DeviceInfo.Id);
            }

            // The hub is consulted only when the local search fails. Session must be assigned by
            // then. If the hub is not connected, or no hub client has this id, the result is null.
            if (Session.IsHubConnected)
            {
                var clients = Session.TitanHub.GetClients();
                var inf = clients.FirstOrDefault(c => c.ClientId == clientId);
                if (inf != null)
                {
                    // Creates, fills and adds the item only if the id is new, so an existing entry
                    // is never overwritten here.
                    if (!InfoItemExists(inf.Id))
                    {
                        var item = CreateInfoItem(inf.Id) as DeviceStateInfo;
                        item.DeviceInfo = inf;
                        AddInfoItem(inf.Id, item);
                    }
                    return GetDeviceInfo(inf.Id);
                }
            }
            return null;
        }

        public ITitanSession Session { get; set; }
    }
}
