/*
 * Event contract raised on a layout change, passing LayoutChangedEventArgs to handlers.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface INotifyLayoutEventsEvents {
        event EventHandler<LayoutChangedEventArgs> LayoutChanged;
    }
}
