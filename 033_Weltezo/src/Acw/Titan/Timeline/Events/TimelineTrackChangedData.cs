using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Timeline.Events
{
	/// <summary>
	/// A change to a track of a timeline; a TrackId of 0 stands for the timeline itself.
	/// </summary>
	[DataContract]
	public class TimelineTrackChangedData : TimelineChangedData
	{
		public TimelineTrackChangedData() { }

		public override object BuildKey()
		{
			return new TimelineChangedEventKey(TrackId, ChangeType);
		}

		[DataMember]
		public int TrackId { get; set; }
	}
}
