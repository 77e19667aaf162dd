/*
 * Playback groups view: all, single, playbacks only, or options.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum PlaybackGroupsViewMode
    {
        All = 0,
        Single = 1,
        PlaybacksOnly = 2,
        Options = 3
    }
}
