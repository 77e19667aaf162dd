/*
 * Read-only view of shape settings: phase, offset, speed, fixture overlap, absolute mode, phase
 * master and fader options, with SizeOnFader taken from SizeOnFaderOption.
 */
namespace Weltezo.Titan.PixelMapper.Info.Shapes
{
    public interface IReadOnlyShapeProperties
    {
        double Phase { get; }

        double PhaseOffset { get; }

        double Speed { get; }

        bool IsAbsolute { get; }

        bool SpeedOnFader { get; }

        SizeOnFaderOption SizeOnFader { get; }

        double FixtureOverlap { get; }

        bool PhaseMaster { get; }
    }
}
