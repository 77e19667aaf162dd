namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// When a cue list moves fixtures while they are dark.
    /// </summary>
    public enum AcwMoveInDarkMode
    {
        None,
        Disabled,
        CueNumber,
        OffsetSeconds,
        Enabled,
        EasingOnly,
        Unknown
    }
}
