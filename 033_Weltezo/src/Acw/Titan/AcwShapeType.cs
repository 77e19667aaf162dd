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
        All = Dynamic | Ramp
    }
}
