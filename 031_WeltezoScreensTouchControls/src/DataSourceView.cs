/*
 * Which set of values a view draws from, from all values down to mastered ones.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum DataSourceView
    {
        All = 0,
        Stage = 1,
        Programmer = 2,
        Selected = 3,
        LiveCues = 4,
        ConnectedCue = 5,
        Frozen = 6,
        Mastered = 7
    }
}
