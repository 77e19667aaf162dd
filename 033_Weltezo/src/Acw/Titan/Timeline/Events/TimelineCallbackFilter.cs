/*
 * Dispatches a timeline event to one client: when the client implements INotifyTimelineEvents, the
 * event id picks the handler method, and the data is passed cast to that event's typed collection.
 * The result is true only when a handler ran; other clients and unknown ids give false.
 */
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Timeline.Events
{
	public class TimelineCallbackFilter : ICallbackFilter<TimelineEvents>
	{
		public bool NotifyClient(IAcwEventNotify<TimelineEvents> client, TimelineEvents eventId, AcwEventData data)
		{
			if (client is INotifyTimelineEvents handler)
			{
				switch (eventId)
				{

					case TimelineEvents.TimelineChanged:
						// If data doesn't match the event id, the cast throws InvalidCastException
						// at runtime.
						handler.OnTimelineChanged((AcwEventDataCollection<TimelineChangedData>)data);
						return true;

					case TimelineEvents.TimelineTrackChanged:
						handler.OnTimelineTrackChanged((AcwEventDataCollection<TimelineTrackChangedData>)data);
						return true;

					case TimelineEvents.TimelineTrackTriggerGroupChanged:
						handler.OnTimelineTrackTriggerGroupChanged((AcwEventDataCollection<TimelineTriggerGroupChangedData>)data);
						return true;

					case TimelineEvents.TimelineTrackTriggerChanged:
						handler.OnTimelineTrackTriggerChanged((AcwEventDataCollection<TimelineTrackTriggerChangedData>)data);
						return true;

					// Ids without a case here are not delivered to this client.
					default:
						return false;
				}
			}

			return false;
		}
	}
}
