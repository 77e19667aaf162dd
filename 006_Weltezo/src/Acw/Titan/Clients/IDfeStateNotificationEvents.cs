/*
 * Groups four events about an active Dfe node: lost, requested, sync clock error and disk full,
 * each with its own argument type.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

public interface IDfeStateNotificationEvents {
        event EventHandler<ActiveDfeNodeLostEventArgs> ActiveDfeNodeLost;
        event EventHandler<ActiveDfeNodeRequestedEventArgs> ActiveDfeNodeRequested;
        event EventHandler<ActiveDfeNodeSyncClockErrorEventArgs> ActiveDfeNodeSyncClockError;
        event EventHandler<ActiveDfeNodeDiskFullEventArgs> ActiveDfeNodeDiskFull;
    }
}
