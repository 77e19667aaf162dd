/*
 * Event contract raised when a timecode timer changes, passing TimecodeTimerChangedEventArgs.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface INotifyTimecodeEventsEvents {
        event EventHandler<TimecodeTimerChangedEventArgs> TimecodeTimerChanged;
    }
}
