namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Speed source of an effect; converts to and from AcwMaster.
    /// </summary>
    public enum AcwSpeedSource
    {
        FreeRun,
        LocalClock,
        BPM1,
        BPM2,
        BPM3,
        BPM4,
        BPM5,
        BPM6,
        BPM7,
        BPM8,
        Rate1,
        Rate2,
        Rate3,
        Rate4,
        Undefined,
        Unassigned,
        MSEx_0__SourceAllValues,
        BPMMaster1 = BPM1,
        BPMMaster2 = BPM2,
        BPMMaster3 = BPM3,
        BPMMaster4 = BPM4,
        TCNETMaster1 = BPM5,
        TCNETMaster2 = BPM6,
        TCNETMaster3 = BPM7,
        TCNETMaster4 = BPM8,
        RateMaster1 = Rate1,
        RateMaster2 = Rate2,
        RateMaster3 = Rate3,
        RateMaster4 = Rate4
    }
}
