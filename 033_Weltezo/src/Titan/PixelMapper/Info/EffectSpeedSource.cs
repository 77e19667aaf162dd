/*
 * Speed source for an effect: its own speed or the master BPM.
 */
namespace Weltezo.Titan.PixelMapper.Info
{
    public enum EffectSpeedSource
    {
        Effect,
        MasterBPM
    }
}
