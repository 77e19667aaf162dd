/*
 * Hands pixel-mapper events to clients implementing INotifyPixelMapperEvents. Lifecycle events go
 * to the live-state handler with lifecycle data, and structure changes go to the structure handler
 * with base pixel-map data. Other clients or ids return false.
 */
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.PixelMapper
{
	public class PixelMapperCallbackFilter : ICallbackFilter<PixelMapperEvents>
	{
		public bool NotifyClient(IAcwEventNotify<PixelMapperEvents> client, PixelMapperEvents eventId, AcwEventData data)
		{
			INotifyPixelMapperEvents notifyPixelMapper = client as INotifyPixelMapperEvents;

			if (notifyPixelMapper != null)
			{
				switch (eventId)
				{
					case PixelMapperEvents.Lifecycle:
						// The payload must be a collection of PixelMapLifecycleEventData, or the
						// cast throws.
						notifyPixelMapper.OnPixelMapperLiveStateChanged((AcwEventDataCollection<PixelMapLifecycleEventData>)data);
						return true;

					case PixelMapperEvents.StructureChanged:
						notifyPixelMapper.OnPixelMapperStructureChanged((AcwEventDataCollection<PixelMapEventData>)data);
						return true;
				}
			}

			return false; // Ignore
		}
	}
}
