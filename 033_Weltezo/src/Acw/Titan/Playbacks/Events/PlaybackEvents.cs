/*
 * Names the nine playback notifications, numbered 1 to 9 in an order that differs from the
 * callback declarations in INotifyPlaybackEvents.
 */
namespace Weltezo.Acw.Titan.Playbacks.Events
{
    public enum PlaybackEvents
    {
        LiveStateChanged = 1,

        PlaybackCueFixtureChanged = 2,

        FirePlaybackCueMacros = 3,

        PlaybackChanged = 4,

        PlaybackPaletteUpdated = 5,

        PlaybackCueChanged = 6,

        PlaybackCuePropertyChanged = 7,

        PlaybackCueFixtureOrderChanged = 8,

        MoveInDarkFired = 9
    }
}
