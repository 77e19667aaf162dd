/*
 * Event contract reporting updated RDM device information through DeviceInfoUpdatedEventArgs.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface INotifyRdmEventsEvents {
        event EventHandler<DeviceInfoUpdatedEventArgs> DeviceInfoUpdated;
    }
}
