/*
 * Direction names for pixel-mapper effects; values are implicit, so None is 0 and Random is 14,
 * and the block from Forward continues at 15.
 */
namespace Weltezo.Titan.PixelMapper.Info.Direction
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
        Random,
        // The shape editor's names for the shape directions it reads back.
        Forward,
        Backward,
        Up,
        Down,
        Right,
        OutDown,
        LeftDown,
        RightUp,
        RightDown,
        LeftUp,
        CircleOut,
        LinearOut,
    }
}
