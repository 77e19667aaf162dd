/*
 * Values for the SizeOnFader shape setting; NoneFader is 0.
 */
namespace Weltezo.Titan.PixelMapper.Info.Shapes
{
    public enum SizeOnFaderOption
    {
        NoneFader,

        AllFader,

        HTPFader
    }
}
