/*
 * DJ display zoom levels; each value is its percentage, from 100 down to 10.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum PioneerDJZoomMode
    {
        Percent100 = 100,
        Percent75 = 75,
        Percent50 = 50,
        Percent25 = 25,
        Percent10 = 10
    }
}
