/*
 * Auto-scroll offset choices; each value equals the number in its name.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum AutoScrollOffset
    {
        Two = 2,
        Five = 5,
        Ten = 10,
        Fifteen = 15,
        Twenty = 20,
        TwentyFive = 25
    }
}
