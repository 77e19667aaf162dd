namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// How a recorded value tracks through later cues.
    /// </summary>
    public enum AcwTrackingType
    {
        NotSet,
        Mixed,
        Block,
        CueOnly,
        Solo,
        SoloIndex,
        Default,
        Fixture,
        LiveOverride,
        TrackingLocked,
        TrackingOff,
        TrackingOn,
        Stop,
        Track,
        BlockShape,
        Blind,
        Hazy
    }
}
