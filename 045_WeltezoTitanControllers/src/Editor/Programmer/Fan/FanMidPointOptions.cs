/*
 * Fan midpoint choices valued 0 to 3, with Custom last at 3.
 */
namespace Weltezo.Titan.Controllers.Editor.Programmer.Fan
{
    public enum FanMidPointOptions
    {
        First,
        Middle,
        Last,
        Custom
    }
}
