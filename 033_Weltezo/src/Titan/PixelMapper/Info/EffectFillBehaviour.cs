/*
 * Choices for what an effect does on fill, Disabled being the default 0.
 */
namespace Weltezo.Titan.PixelMapper.Info
{
    public enum EffectFillBehaviour
    {
        Disabled,
        Freeze,
        StopGenerator,
        Kill,
        StopIfFilled
    }
}
