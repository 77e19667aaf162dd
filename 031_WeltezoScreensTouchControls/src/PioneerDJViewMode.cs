/*
 * DJ display layouts: Full, Master, Condensed, or CDJ1.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum PioneerDJViewMode
    {
        Full = 0,
        Master = 1,
        Condensed = 2,
        CDJ1 = 3
    }
}
