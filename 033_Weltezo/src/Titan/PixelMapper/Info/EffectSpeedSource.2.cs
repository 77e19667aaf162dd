/*
 * Where an effect's speed comes from: its own setting or the master BPM.
 */
namespace Weltezo.Titan.PixelMapper.Info
{
    public enum EffectSpeedSource
    {
        Effect,

        MasterBPM
    }
}
