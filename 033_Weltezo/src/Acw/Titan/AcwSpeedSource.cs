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
    }
}
