/*
 * Two ways to recall a position; WhereSelected is zero and so is the default.
 */
namespace Weltezo.Screens.Layout.Stack
{
    public enum RecallPosition
    {
        WhereSelected = 0,
        AsRecorded = 1,
    }
}
