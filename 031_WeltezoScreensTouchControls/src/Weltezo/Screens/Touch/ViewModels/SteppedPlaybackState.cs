/*
 * Stepped playback state: stopped, paused, or running forwards, backwards, random or bounce.
 */
namespace Weltezo.Screens.Touch.ViewModels
{
    public enum SteppedPlaybackState
    {
        Stopped = 0,
        Paused = 1,
        Forwards = 2,
        Backwards = 3,
        Random = 4,
        Bounce = 5
    }
}
