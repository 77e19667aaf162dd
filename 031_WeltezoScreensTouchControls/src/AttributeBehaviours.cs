/*
 * Kinds of behaviour set on an attribute: curve, limits, offset, invert, freeze.
 */
namespace Weltezo.Screens.Touch.Controls
{
    public enum AttributeBehaviours
    {
        Curve = 0,
        UpperLimit = 1,
        LowerLimit = 2,
        Offset = 3,
        Invert = 4,
        Freeze = 5
    }
}
