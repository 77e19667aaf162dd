/*
 * Read-only contract pairing a fixture id and a blend index with four float values, A, R, G and B.
 */
namespace Weltezo.Acw.Titan.PixelMapper
{
    public interface IPixelMapBlend
    {
        int FixtureId { get; }

        int BlendIndex { get; }

        float A { get; }

        float R { get; }

        float G { get; }

        float B { get; }
    }
}
