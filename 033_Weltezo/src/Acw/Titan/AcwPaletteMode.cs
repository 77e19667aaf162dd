namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// How a palette is recorded and applied. Callers test the modes as flags.
    /// </summary>
    [System.Flags]
    public enum AcwPaletteMode
    {
        Shared = 1,
        Preset = 2,
        Absolute = 4,
        Local = 8,
        Free = 16,
        Instant = 32,
        Unknown = 64,
        Global = 128,
        Normal = 256,
        PreferEffects = 512,
        DestroyRecord = 1024,
        UnSpecified = 2048,
        Intensity = 4096,
        Position = 8192,
        Colour = 16384
    }
}
