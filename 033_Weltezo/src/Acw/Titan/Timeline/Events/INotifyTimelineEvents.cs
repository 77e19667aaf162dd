/*
 * Declares timeline event kinds and four one-way callbacks covering timelines, tracks, trigger
 * groups and triggers, each receiving its own data type in an AcwEventDataCollection.
 */
using System.ServiceModel;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Timeline.Events
{
    /// <summary>
    /// Explicit values 1 to 4 keep each kind's number fixed; 0 is not a member.
    /// </summary>
    public enum TimelineEvents
    {
        TimelineChanged = 1,
        TimelineTrackChanged = 2,
        TimelineTrackTriggerGroupChanged = 3,
        TimelineTrackTriggerChanged = 4
    }

    public interface INotifyTimelineEvents : IAcwEventNotify<TimelineEvents>
    {
        /// <summary>
        /// All four callbacks register the same AcwTimelineChangeType, TimelineProperties and
        /// TimelineChangedEventKey known types and differ only in the data type, which is listed
        /// first.
        /// </summary>
        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(TimelineChangedData)), ServiceKnownType(typeof(AcwTimelineChangeType)), ServiceKnownType(typeof(TimelineProperties)), ServiceKnownType(typeof(TimelineChangedEventKey))]
        void OnTimelineChanged(AcwEventDataCollection<TimelineChangedData> timelineStates);

        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(TimelineTrackChangedData)), ServiceKnownType(typeof(AcwTimelineChangeType)), ServiceKnownType(typeof(TimelineProperties)), ServiceKnownType(typeof(TimelineChangedEventKey))]
        void OnTimelineTrackChanged(AcwEventDataCollection<TimelineTrackChangedData> trackStates);

        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(TimelineTriggerGroupChangedData)), ServiceKnownType(typeof(AcwTimelineChangeType)), ServiceKnownType(typeof(TimelineProperties)), ServiceKnownType(typeof(TimelineChangedEventKey))]
        void OnTimelineTrackTriggerGroupChanged(AcwEventDataCollection<TimelineTriggerGroupChangedData> triggerGroupStates);

        [OperationContract(IsOneWay = true), ServiceKnownType(typeof(TimelineTrackTriggerChangedData)), ServiceKnownType(typeof(AcwTimelineChangeType)), ServiceKnownType(typeof(TimelineProperties)), ServiceKnownType(typeof(TimelineChangedEventKey))]
        void OnTimelineTrackTriggerChanged(AcwEventDataCollection<TimelineTrackTriggerChangedData> triggerStates);
    }
}
