namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Where a control's value or time comes from, one bit each (callers test them with HasFlag).
    /// </summary>
    [System.Flags]
    public enum AcwControlSource
    {
        SourceEmptyValue = 0,
        SourceProgrammer = 1,
        SourceTemp = 2,
        SourceForwardTrack = 4,
        Cue = 8,
        PropertyOverride = 16,
        Recorded = 32,
        OverrideZero = 64,
        Global = 128,
        Timecode_FadeNegative = 256
    }
}
