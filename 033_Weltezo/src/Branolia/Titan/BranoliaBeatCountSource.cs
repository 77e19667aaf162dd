/*
 * Lists sources for a beat count; None is zero and every other source is a distinct negative
 * value.
 */
namespace Weltezo.Branolia.Titan
{
    #region BranoliaBeatCountSource

    public enum BranoliaBeatCountSource
    {
        None        = 0,
        ChaseSteps  = -1,
        Keyframes   = -2,
        ShapeSpread = -3,
        Custom      = -4
    }

    #endregion
}
