/*
 * Attribute bank identifiers numbered by declaration order, from All (0) to FX (11).
 */
namespace Weltezo.Titan.Controllers
{
    public enum AttributeBankNames
    {
        All,
        Intensity,
        Shutter,
        Position,
        Colour,
        ColourMix,
        Gobo1,
        Gobo2,
        Beam,
        Effect,
        Special,
        FX
    }
}
