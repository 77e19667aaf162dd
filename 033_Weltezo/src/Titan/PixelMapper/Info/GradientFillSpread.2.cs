/*
 * Spread modes for a gradient fill; Pad is the zero default.
 */
namespace Weltezo.Titan.PixelMapper.Info
{
    public enum GradientFillSpread
    {
        Pad,

        Reflect,

        Repeat
    }
}
