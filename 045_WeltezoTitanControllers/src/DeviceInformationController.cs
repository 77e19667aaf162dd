/*
 * Keeps one DeviceStateInfo per device id and updates it from single setters, from batches of
 * network device records, and on demand from the connected hub. Each setter fetches the item by id
 * and changes it only if the value differs, then calls OnUpdated, so an unchanged value raises no
 * notification. A lookup by client id searches the stored items first and then falls back to the
 * session's hub, adding any device it finds there. On construction the controller registers itself
 * with its provider under "Devices.Controller".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("Devices")]
    public class DeviceInformationController : InfoController<string>, ITitanController
    {
        public DeviceInformationController()
            : base(true)
        {
            RegisterInterfaces();
        }

        protected override StateInfo CreateInfoItem(string id)
        {
            // The nested initializer sets Id on the DeviceInfo object that DeviceStateInfo already
            // holds; it does not create a new one.
            return new DeviceStateInfo {DeviceInfo = {Id = id}};
        }

        protected override StateInfo CreateInfoItem()
        {
            // Items here always need a device id, so the parameterless factory is refused.
            throw new NotSupportedException("Use the other CreateInfoItem call");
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
            var info = GetInfoItem(id) as DeviceStateInfo;
            if (info.DeviceInfo.Legend != legend)
            {
                info.DeviceInfo.Legend = legend;
                info.OnUpdated();
            }
        }

        public void SetManufacturerLabel(string id, string label)
        {
            var info = GetInfoItem(id) as DeviceStateInfo;
            if (info.DeviceInfo.Notes != label)
            {
                info.DeviceInfo.Notes = label;
                info.OnUpdated();
            }
        }

        public void AddDmxOutput(string id, int endpointId)
        {
            var info = GetInfoItem(id) as DeviceStateInfo;

            // Add returns false for an endpoint already present, so adding the same id again
            // raises no update.
            if (info.EndpointIds.Add(endpointId))
            {
                info.OnUpdated();
            }
        }

        public void SetDmxNodeInformation(string id, IEnumerable<DmxNodeInformation> nodeInfo)
        {
            var info = GetInfoItem(id) as DeviceStateInfo;

            // The comparison is by reference, so a new sequence with the same nodes still counts
            // as a change and replaces the stored one.
            if (info.DmxNodes != nodeInfo)
            {
                info.DmxNodes = nodeInfo;
                info.OnUpdated();
            }
        }

        public IEnumerable<DeviceStateInfo> GetAllDevices()
        {
            // ToList copies the values, so the returned list does not change when devices are
            // added later.
            return infoMap.Values.Cast<DeviceStateInfo>().ToList();
        }

        internal void UpdateDeviceInfo(IEnumerable<AcwTitanNetDeviceInformation> enumerable)
        {
            // The whole batch is applied under itemMapLock, and each record replaces the item's
            // DeviceInfo as a whole rather than field by field.
            lock(itemMapLock)
            {
                foreach (var idevice in enumerable)
                {
                    var device = GetInfoItem(idevice.Id) as DeviceStateInfo;
                    device.DeviceInfo = idevice;
                    device.OnUpdated();
                }
            }            
        }

        public DeviceStateInfo GetDeviceInfo(string deviceId) 
        {
            return GetInfoItem(deviceId) as DeviceStateInfo;
        }

        public DeviceStateInfo GetDeviceInfoFromClientId(AcwClientId clientId) 
        {
            var allDevices = GetAllDevices();
            foreach (var device in allDevices)
            {
                if (device.DeviceInfo != null && device.DeviceInfo.ClientId == clientId)
                {
                    return GetDeviceInfo(device.DeviceInfo.Id);
                }
            }

            // Reached only when no stored device has this client id, and Session must be set by
            // then. A hub client found here is added as a new item unless its id already exists,
            // and is then returned from the map.
            if (Session.IsHubConnected)
            {
                var deviceInfo = Session.TitanHub.GetClients().FirstOrDefault(c => c.ClientId == clientId);
                if (deviceInfo != null)
                {
                    if (!InfoItemExists(deviceInfo.Id))
                    {
                        var devInfo = CreateInfoItem(deviceInfo.Id) as DeviceStateInfo;
                        devInfo.DeviceInfo = deviceInfo;
                        AddInfoItem(deviceInfo.Id, devInfo);
                    }

                    return GetDeviceInfo(deviceInfo.Id);
                }
            }

            // Null when neither the stored items nor a connected hub know this client id.
            return null;
        }

        public ITitanSession Session { get; set; }
    }
}
