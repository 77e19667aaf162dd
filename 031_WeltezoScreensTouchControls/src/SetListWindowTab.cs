/*
 * Set list window tabs: the track list or parked tracks.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum SetListWindowTab
    {
        Tracklist = 0,
        Parked = 1
    }
}
