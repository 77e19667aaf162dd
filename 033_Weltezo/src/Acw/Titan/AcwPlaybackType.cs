namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The kind of playback a playback id names.
    /// </summary>
    public enum AcwPlaybackType
    {
        Cue,
        CueList,
        Chase,
        Palette,
        Memory,
        Macro,
        Programmer,
        PlaybackTypeCue,
        None,
        Collection,
        ColorChase,
        EffectPalette,
        PlayBack,
        Sequence,
        Timer,
        Ordinary,
        PixelMap,
        Unknown,
    }
}
