namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Kinds of shape; ClearOptions.EffectMask uses All to clear every kind.
    /// </summary>
    [System.Flags]
    public enum AcwShapeType
    {
        Dynamic = 1,
        Ramp = 2,
        Flat = 4,
        KeyFrameShape = 8,
        MaskShape = 16,
        SuperShape = 32,
        All = Dynamic | Ramp | Flat | KeyFrameShape | MaskShape | SuperShape
    }
}
