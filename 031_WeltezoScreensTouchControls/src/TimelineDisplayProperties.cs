/*
 * Shared timeline heights: 40 for a playback block, 20 for a track break.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public static class TimelineDisplayProperties
    {
        public const double PlaybackBlockHeight = 40d;
        public const double TrackBreakHeight = 20d;
    }
}
