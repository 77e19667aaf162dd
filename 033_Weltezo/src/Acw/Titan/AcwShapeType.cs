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
        Legacy = 64,
        Pixel = 128,
        Pan = 256,
        Skip = 512,
        Fountain = 1024,
        Standard = 2048,
        All = Dynamic | Ramp | Flat | KeyFrameShape | MaskShape | SuperShape
    }
}
