using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Timeline.Events
{
	/// <summary>
	/// Key of a timeline event: the id of the changed item (timeline, track, trigger group or trigger)
	/// and the kind of change; a later change with the same pair replaces the earlier one.
	/// </summary>
	[DataContract]
	public sealed class TimelineChangedEventKey : IExtensibleDataObject
	{
		[DataMember]
		readonly int id;

		[DataMember]
		readonly AcwTimelineChangeType changeType;

		public TimelineChangedEventKey(int id, AcwTimelineChangeType changeType)
		{
			this.id = id;
			this.changeType = changeType;
		}

		public int Id { get { return id; } }
		public AcwTimelineChangeType ChangeType { get { return changeType; } }

		public override bool Equals(object obj)
		{
			var key = obj as TimelineChangedEventKey;
			return key != null && key.id == id && key.changeType == changeType;
		}

		public override int GetHashCode()
		{
			return id ^ (int)changeType << 16;
		}

		public ExtensionDataObject ExtensionData { get; set; }
	}
}
