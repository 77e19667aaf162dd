/*
 * Fader options for shape size: NoneFader, AllFader or HTPFader, with NoneFader as the default.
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
