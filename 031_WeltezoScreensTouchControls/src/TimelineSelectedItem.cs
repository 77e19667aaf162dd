/*
 * What is selected on a timeline: nothing, trigger, timeline, or cursor.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum TimelineSelectedItem
    {
        None = 0,
        Trigger = 1,
        Timeline = 2,
        Cursor = 3
    }
}
