/*
 * Spread modes for a gradient fill: Pad, Reflect or Repeat, Pad being the default 0.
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
