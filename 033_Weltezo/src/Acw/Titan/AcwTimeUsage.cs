namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// How a time (fade, delay) is taken: its own value, a global or individual time, or not used.
    /// </summary>
    public enum AcwTimeUsage
    {
        Uninitialised,
        Value,
        Off,
        On,
        Disabled,
        NotUsed,
        Global,
        Individual,
        AsIn,
        TrackTime,
        Time
    }
}
