using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Timeline.Events
{
	/// <summary>
	/// Routes the four timeline event ids to clients that implement INotifyTimelineEvents. Returns
	/// true only when one was delivered.
	/// </summary>
	public class TimelineCallbackFilter : ICallbackFilter<TimelineEvents>
	{
		public bool NotifyClient(IAcwEventNotify<TimelineEvents> client, TimelineEvents eventId, AcwEventData data)
		{
			if (client is INotifyTimelineEvents handler)
			{
				switch (eventId)
				{

					case TimelineEvents.TimelineChanged:
						// The cast through object lets this compile. If data doesn't match the
						// event id, it throws InvalidCastException at runtime.
						handler.OnTimelineChanged((AcwEventDataCollection<TimelineChangedData>)(object)data);
						return true;

					case TimelineEvents.TimelineTrackChanged:
						handler.OnTimelineTrackChanged((AcwEventDataCollection<TimelineTrackChangedData>)(object)data);
						return true;

					case TimelineEvents.TimelineTrackTriggerGroupChanged:
						handler.OnTimelineTrackTriggerGroupChanged((AcwEventDataCollection<TimelineTriggerGroupChangedData>)(object)data);
						return true;

					case TimelineEvents.TimelineTrackTriggerChanged:
						handler.OnTimelineTrackTriggerChanged((AcwEventDataCollection<TimelineTrackTriggerChangedData>)(object)data);
						return true;

					default:
						return false;
				}
			}

			// Clients without INotifyTimelineEvents receive nothing.
			return false;
		}
	}
}
