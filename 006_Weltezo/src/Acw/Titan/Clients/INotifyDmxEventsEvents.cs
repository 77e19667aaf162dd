/*
 * Event contract for a changed Dmx line, passing LineChangedEventArgs to handlers.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

public interface INotifyDmxEventsEvents {
        event EventHandler<LineChangedEventArgs> LineChanged;
    }
}
