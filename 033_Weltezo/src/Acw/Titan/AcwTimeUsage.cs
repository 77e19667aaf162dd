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
        Time,
        FadeRate,
        DelayRate,
        TimeCode,
        GlobalUp,
        GlobalDown,
        TimeBasedOnGlobalTime,
        // The callers' special times are negative, so AcwTimeSpan.FromSeconds reads them back.
        Unknown = -1,
        NotSet = -2,
        Default = -3,
        UseDefault = -4,
        All = -5,
        Programmer = -6,
        FromProgrammer = -7,
        WardrobeValue = -8,
        ContextTimes = -9,
        ContextTimesOff = -10,
        UseContextTimes = -11,
        FollowMaster = -12,
        InheritFromSystemSettings = -13,
        KeepGlobalSetting = -14,
        SameAsUp = -15,
        ShortTime = -16,
        UseDivider = -17,
        _2Seconds_Default = -18,
        None = -19,
        UseOther = -20,
        Next = -21,
    }
}
