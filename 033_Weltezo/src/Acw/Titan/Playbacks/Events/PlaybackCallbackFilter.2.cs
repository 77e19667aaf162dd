/*
 * Routes playback events to subscribers. NotifyClient first checks that the client implements the
 * playback notification interface, then switches on the event id and hands the event data to the
 * matching handler, cast to the collection type that event carries. It returns true only when a
 * handler was called, and false for any other client or any event id without a case.
 */
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Playbacks.Events
{
    public class PlaybackCallbackFilter: ICallbackFilter<PlaybackEvents>
    {
        #region ICallbackFilter<PlaybackEvents> Members

        public bool NotifyClient(IAcwEventNotify<PlaybackEvents> client, PlaybackEvents eventId, AcwEventData data)
        {
            var playbackClient = client as INotifyPlaybackEvents;
            if (playbackClient != null)
            {
                // Each case casts data to its own collection type, so whoever raises the event
                // must pair each event id with that type. Cue changed, cue property changed and
                // palette updated all share PlaybackCueEventData, and both fixture events share
                // PlaybackCueFixtureEventData.
                switch (eventId)
                {
                    case PlaybackEvents.LiveStateChanged:
                        playbackClient.OnLiveStateChanged((AcwEventDataCollection<LivePlaybackInformation>)data);
                        return true;

                    case PlaybackEvents.PlaybackChanged:
                        playbackClient.OnPlaybackChanged((AcwEventDataCollection<PlaybackEventData>)data);
                        return true;
                    
                    case PlaybackEvents.PlaybackCueChanged:
                        playbackClient.OnPlaybackCueChanged((AcwEventDataCollection<PlaybackCueEventData>)data);
                        return true;

                    case PlaybackEvents.PlaybackCuePropertyChanged:
                        playbackClient.OnPlaybackCuePropertyChanged((AcwEventDataCollection<PlaybackCueEventData>)data);
                        return true;

                    case PlaybackEvents.PlaybackCueFixtureChanged :
                        playbackClient.OnPlaybackCueFixtureChanged((AcwEventDataCollection<PlaybackCueFixtureEventData>)data);
                        return true;

                    case PlaybackEvents.PlaybackCueFixtureOrderChanged :
                        playbackClient.OnPlaybackCueFixtureOrderChanged((AcwEventDataCollection<PlaybackCueFixtureEventData>)data);
                        return true;

                    case PlaybackEvents.FirePlaybackCueMacros :
                        playbackClient.OnFirePlaybackCueMacros((AcwEventDataCollection<PlaybackCueMacroLinkEventData>)data);
                        return true;

                    case PlaybackEvents.PlaybackPaletteUpdated :
                        playbackClient.OnPlaybackPaletteUpdated((AcwEventDataCollection<PlaybackCueEventData>)data);
                        return true;

                    case PlaybackEvents.MoveInDarkFired :
                        playbackClient.OnMoveInDarkFired((AcwEventDataCollection<LivePlayBackCueInformation>)data);
                        return true;
                }
            }
            // Reached for clients that are not playback clients and for event ids that have no
            // case here.
            return false;
        }

        #endregion
    }
}
