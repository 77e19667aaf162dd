/*
 * Event contract raised when a distributed property changes, passing
 * DistributedPropertyChangedEventArgs.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface IDistributedPropertiesNotificationsEvents {
        event EventHandler<DistributedPropertyChangedEventArgs> DistributedPropertyChanged;
    }
}
