namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// How a palette is recorded and applied.
    /// </summary>
    public enum AcwPaletteMode
    {
        Shared,
        Preset,
        Absolute,
        Local,
        Free,
        Instant,
        Unknown,
        Global,
        Normal,
        PreferEffects,
        DestroyRecord,
        UnSpecified,
        Intensity,
        Position,
        Colour
    }
}
