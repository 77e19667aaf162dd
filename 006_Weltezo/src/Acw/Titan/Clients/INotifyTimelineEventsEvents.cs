namespace Weltezo.Acw.Titan.Clients {
    using System;

    /// <summary>
    /// Event surface for timeline notifications: structure, fader level, active state, live
    /// recording, tracks and triggers.
    /// </summary>
    public interface INotifyTimelineEventsEvents {
        event EventHandler<TimelineChangedEventArgs> TimelineChanged;
        event EventHandler<TimelineFaderLevelChangedEventArgs> TimelineFaderLevelChanged;
        event EventHandler<TimelineActiveChangedEventArgs> TimelineActiveChanged;
        event EventHandler<TimelineLiveRecordEventArgs> TimelineLiveRecord;
        event EventHandler<TimelineTrackChangedEventArgs> TimelineTrackChanged;
        event EventHandler<TimelineTriggerChangedEventArgs> TimelineTriggerChanged;
    }
}
