/*
 * Direction choices valued by declaration order, with None as 0 and Random last at 14.
 */
namespace Weltezo.Titan.Controllers
{
    public enum Direction
    {
        None,
        LeftToRight,
        TopDown,
        HorizontalBlinds,
        RightToLeft,
        BottomUp,
        VerticalBlinds,
        TopLeftIn,
        TopRightIn,
        RadialMiddle,
        BottomLeftIn,
        BottomRightIn,
        BottomMiddleUpRadial,
        EndsInLinear,
        Random
    }
}
