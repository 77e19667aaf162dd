/*
 * Read-only shape settings: phase, phase offset, speed, absolute mode, speed and size fader links,
 * fixture overlap and phase master.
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

        int PhaseMaster { get; }
    }
}
