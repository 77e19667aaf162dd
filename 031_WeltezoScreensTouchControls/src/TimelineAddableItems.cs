/*
 * Items that can be added to a timeline, or none.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum TimelineAddableItems
    {
        None = 0,
        Track = 1,
        NewPlayback = 2,
        ExistingPlayback = 3,
        WaitForGo = 4
    }
}
