namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Where a control's value or time comes from.
    /// </summary>
    public enum AcwControlSource
    {
        SourceEmptyValue,
        SourceProgrammer,
        SourceTemp,
        SourceForwardTrack,
        Programmer,
        Cue,
        PropertyOverride,
        Recorded,
        fixtureProgrammer
    }
}
