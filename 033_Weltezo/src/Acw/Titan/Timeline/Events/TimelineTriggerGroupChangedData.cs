/*
 * Carries the data for a change to a trigger group on a timeline track, adding a group id to the
 * inherited track data.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Timeline.Events
{
    [DataContract]
    public class TimelineTriggerGroupChangedData : TimelineTrackChangedData
    {
        public TimelineTriggerGroupChangedData() { }


        public TimelineTriggerGroupChangedData(AcwTimelineChangeType changeType, int timelineId, int trackId, int triggerGroupId, string propertyId)
        {
            TimelineId = timelineId;
            TrackId = trackId;
            TriggerGroupId = triggerGroupId;
            PropertyId = propertyId;
            ChangeType = changeType;
            Key = BuildKey();
        }

        /// <summary>
        /// Only the group id and change type go into the key, so the timeline, track and property
        /// ids play no part in it.
        /// </summary>
        public override object BuildKey()
        {
            return new TimelineChangedEventKey(TriggerGroupId, ChangeType);
        }

        [DataMember]
        public int TriggerGroupId { get; set; }
    }
}
