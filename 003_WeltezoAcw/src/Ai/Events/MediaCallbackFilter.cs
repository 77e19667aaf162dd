/*
 * Routes media events to clients that implement INotifyMediaEvents: the filter casts the client,
 * picks the handler from the event id and casts the data to the matching collection type. It
 * returns true only when a handler was called.
 */
namespace Weltezo.Acw.Ai.Events
{
	using Acw.Events;
	using Titan.Media;

	public class MediaCallbackFilter : ICallbackFilter<MediaEvents>
	{
		public bool NotifyClient(IAcwEventNotify<MediaEvents> client, MediaEvents eventId, AcwEventData data)
		{
			// A client without the interface gives null here and falls through to false.
			INotifyMediaEvents mediaEventNotifier = client as INotifyMediaEvents;
			if (mediaEventNotifier != null)
			{
				switch (eventId)
				{
					case MediaEvents.UploadUpdate:
						{
							// A direct cast throws InvalidCastException if the data is another
							// type.
							mediaEventNotifier.OnMediaUploadUpdate((AcwEventDataCollection<MediaUploadData>)data);
							return true;
						}
					case MediaEvents.UploadComplete:
						{
							mediaEventNotifier.OnMediaUploadComplete((AcwEventDataCollection<MediaUploadData>)data);
							return true;
						}
					case MediaEvents.UploadCancelled:
						{
							mediaEventNotifier.OnMediaUploadCancelled((AcwEventDataCollection<MediaUploadData>)data);
							return true;
						}
					case MediaEvents.SurfaceChanged:
						{
							mediaEventNotifier.OnTitanSurfaceChanged((AcwEventDataCollection<TitanSurfaceEventData>)data);
							return true;
						}
				}
			}
			return false;
		}
	}
}
