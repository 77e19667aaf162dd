/*
 * Events about handles and their surroundings: handles claimed, released, moved and reset, page
 * index and legend changes, property changes, and handle world property changes and deletion.
 * HandlesReset is the only one declared with plain EventHandler, so it carries no data beyond the
 * sender.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface IHandlesNotificationsEvents {
        event EventHandler<HandleClaimedEventArgs> HandleClaimed;
        event EventHandler<HandleReleasedEventArgs> HandleReleased;
        event EventHandler<HandlesMovedEventArgs> HandlesMoved;
        event EventHandler HandlesReset;
        event EventHandler<PageIndexChangedEventArgs> PageIndexChanged;
        event EventHandler<PageLegendChangedEventArgs> PageLegendChanged;
        event EventHandler<PropertyChangedEventArgs> PropertyChanged;
        event EventHandler<HandleWorldPropertyChangedEventArgs> HandleWorldPropertyChanged;
        event EventHandler<HandleWorldDeletedEventArgs> HandleWorldDeleted;
    }
}
