/*
 * When a fixture cell is shown: never, only if used, or always.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum FixtureCellDisplay
    {
        Never = 0,
        IfUsed = 1,
        Always = 2
    }
}
