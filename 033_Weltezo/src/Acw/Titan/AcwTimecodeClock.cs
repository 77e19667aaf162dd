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
        System1 = Master,
        TimecodeOne = Master,
        Alternate1 = 892,
        System2 = Alternate1,
        Alternate2 = 893,
        System3 = Alternate2,
        Alternate3 = 894,
        System4 = Alternate3
    }
}
