/*
 * Event contract for a timer change, passing TimerChangedEventArgs to handlers.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface ITimecodeUpdateEvents {
        event EventHandler<TimerChangedEventArgs> TimerChanged;
    }
}
