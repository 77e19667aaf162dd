/*
 * Playback view tabs: options or cues.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum PlaybackViewMode
    {
        Options = 0,
        Cues = 1
    }
}
