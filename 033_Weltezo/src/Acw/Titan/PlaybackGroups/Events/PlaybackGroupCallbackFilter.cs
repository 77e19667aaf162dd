/*
 * Forwards the single playback-group event, PlaybackGroupChanged, to clients implementing
 * INotifyPlaybackGroupEvents, with its data cast to a collection of PlaybackGroupChangedData;
 * anything else returns false without a call.
 */
using Weltezo.Acw.Events;


namespace Weltezo.Acw.Titan.PlaybackGroups.Events
{
	public class PlaybackGroupCallbackFilter : ICallbackFilter<PlaybackGroupEvents>
	{

		public bool NotifyClient(IAcwEventNotify<PlaybackGroupEvents> client, PlaybackGroupEvents eventId, AcwEventData data)
		{
			INotifyPlaybackGroupEvents notify = client as INotifyPlaybackGroupEvents;
			if (notify != null)
			{
				switch (eventId) 
				{
					case PlaybackGroupEvents.PlaybackGroupChanged:
						notify.OnPlaybackGroupChanged((AcwEventDataCollection<PlaybackGroupChangedData>)data);
						return true;
				}
			}

			return false; //ignore;
		}
	}
}
