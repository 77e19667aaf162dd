namespace Weltezo.Acw.Titan.Clients {
    using System;

    /// <summary>
    /// Event surface for timeline notifications: timelines, tracks, trigger groups
    /// and triggers.
    /// </summary>
    public interface INotifyTimelineEventsEvents {
        event EventHandler<TimelineChangedEventArgs> TimelineChanged;
        event EventHandler<TimelineTrackChangedEventArgs> TimelineTrackChanged;
        event EventHandler<TimelineTrackTriggerGroupChangedEventArgs> TimelineTrackTriggerGroupChanged;
        event EventHandler<TimelineTrackTriggerChangedEventArgs> TimelineTrackTriggerChanged;
    }
}
