using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Timeline.Events
{
	/// <summary>
	/// A change to a timeline: what changed (PropertyId names a TimelineProperties member), its fader
	/// level, and the client that made it.
	/// </summary>
	[DataContract]
	public class TimelineChangedData : AcwEventData
	{
		public TimelineChangedData() { }

		public TimelineChangedData(AcwTimelineChangeType changeType, int timelineId, string propertyId, float timelineLevel, AcwClientId clientId)
		{
			TimelineId = timelineId;
			PropertyId = propertyId;
			ChangeType = changeType;
			TimelineLevel = timelineLevel;
			ClientId = clientId;
			Key = BuildKey();
		}

		public override object BuildKey()
		{
			return new TimelineChangedEventKey(TimelineId, ChangeType);
		}

		[DataMember]
		public AcwTimelineChangeType ChangeType { get; set; }

		[DataMember]
		public int TimelineId { get; set; }

		[DataMember]
		public string PropertyId { get; set; }

		[DataMember]
		public float TimelineLevel { get; set; }

		[DataMember]
		public AcwClientId ClientId { get; set; }
	}
}
