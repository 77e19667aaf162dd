namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The console's timecode clocks, by timecode id: the four global clocks are ids 891 to 894
    /// (see TimecodeInformation.IsTimecodeGlobal).
    /// </summary>
    public enum AcwTimecodeClock
    {
        ProTimeClock = -1,
        None = 0,
        Master = 891,
        Alternate1 = 892,
        Alternate2 = 893,
        Alternate3 = 894,
    }
}
