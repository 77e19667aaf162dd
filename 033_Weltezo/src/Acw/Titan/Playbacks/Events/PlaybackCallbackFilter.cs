/*
 * Dispatches playback events to clients implementing INotifyPlaybackEvents, with one handler and
 * one payload type per event id. Live state uses LivePlaybackInformation and playback changes use
 * PlaybackEventData. Cue, cue-property and palette updates share PlaybackCueEventData, and fixture
 * and fixture-order changes share PlaybackCueFixtureEventData. Macro firing uses
 * PlaybackCueMacroLinkEventData and move-in-dark uses LivePlayBackCueInformation. Clients without
 * the interface and unlisted ids return false.
 */
using Weltezo.Acw.Events;


namespace Weltezo.Acw.Titan.Playbacks.Events
{
	public class PlaybackCallbackFilter : ICallbackFilter<PlaybackEvents>
	{

		public bool NotifyClient(IAcwEventNotify<PlaybackEvents> client, PlaybackEvents eventId, AcwEventData data)
		{
			INotifyPlaybackEvents notify = client as INotifyPlaybackEvents;
			if (notify != null)
			{
				switch (eventId) 
				{
					case PlaybackEvents.LiveStateChanged:
						notify.OnLiveStateChanged((AcwEventDataCollection<LivePlaybackInformation>)data);
						return true;
					case PlaybackEvents.PlaybackChanged:
						notify.OnPlaybackChanged((AcwEventDataCollection<PlaybackEventData>)data);
						return true;
					case PlaybackEvents.PlaybackCueChanged:
						notify.OnPlaybackCueChanged((AcwEventDataCollection<PlaybackCueEventData>)data);
						return true;
					case PlaybackEvents.PlaybackCuePropertyChanged:
						notify.OnPlaybackCuePropertyChanged((AcwEventDataCollection<PlaybackCueEventData>)data);
						return true;
					case PlaybackEvents.PlaybackCueFixtureChanged:
						notify.OnPlaybackCueFixtureChanged((AcwEventDataCollection<PlaybackCueFixtureEventData>)data);
						return true;
					case PlaybackEvents.PlaybackCueFixtureOrderChanged:
						notify.OnPlaybackCueFixtureOrderChanged((AcwEventDataCollection<PlaybackCueFixtureEventData>)data);
						return true;
					case PlaybackEvents.FirePlaybackCueMacros:
						notify.OnFirePlaybackCueMacros((AcwEventDataCollection<PlaybackCueMacroLinkEventData>)data);
						return true;
                    case PlaybackEvents.PlaybackPaletteUpdated:
                        // Palette updates reuse the cue payload type, so a PlaybackCueEventData
                        // collection is expected here, as for cue changes.
                        notify.OnPlaybackPaletteUpdated((AcwEventDataCollection<PlaybackCueEventData>)data);
                        return true;
                    case PlaybackEvents.MoveInDarkFired:
						notify.OnMoveInDarkFired((AcwEventDataCollection<LivePlayBackCueInformation>)data);
						return true;
				}
			}

			return false; //ignore;
		}
	}
}
