/*
 * Carries the data for a change to one trigger inside a trigger group, adding a trigger id to the
 * inherited ids and keying the change by that trigger id and its change type.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Timeline.Events
{
    [DataContract]
    public class TimelineTrackTriggerChangedData : TimelineTriggerGroupChangedData
    {
        private int triggerId;

        public TimelineTrackTriggerChangedData() { }

        public TimelineTrackTriggerChangedData(AcwTimelineChangeType changeType, int timelineId, int trackId, int triggerGroupId, int triggerId, string propertyId)
        {
            TimelineId = timelineId;
            TrackId = trackId;
            TriggerGroupId = triggerGroupId;
            TriggerId = triggerId;
            PropertyId = propertyId;
            ChangeType = changeType;
            // Key is built last, after TriggerId and ChangeType are assigned; building it earlier
            // would key the event on default values.
            Key = BuildKey();
        }

        public override object BuildKey()
        {
            return new TimelineChangedEventKey(TriggerId, ChangeType);
        }

        [DataMember]
        public int TriggerId
        {
            get
            {
                return triggerId;
            }
            set
            {
                triggerId = value;
            }
        }
    }
}
