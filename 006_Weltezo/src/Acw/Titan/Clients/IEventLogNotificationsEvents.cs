/*
 * Event pair for the event log: one for an added entry, one for an acknowledged entry.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface IEventLogNotificationsEvents {
        event EventHandler<LogEntryAddedEventArgs> LogEntryAdded;
        event EventHandler<LogEntryAcknowledgedEventArgs> LogEntryAcknowledged;
    }
}
