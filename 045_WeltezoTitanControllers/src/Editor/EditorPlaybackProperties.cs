/*
 * Playback editor property identifiers laid out like CueProperties: Other is -2, None is -1, and
 * the rest count up from Legend at 1 to FlashOutTime at 22. No member is 0.
 */
namespace Weltezo.Titan.Controllers.Editor
{
    public enum EditorPlaybackProperties
    {
        Other = -2,
        None = -1,
        Legend = 1,
        StopOnFinalStep,
        LinkOffset,
        LinkOffsetType,
        XFade,
        BPM,
        FixtureOverlap,
        PlayOrder,
        Timecode,
        ChaseGlobalLink,
        OmitAddSwop,
        FaderControl,
        LiveCue,
        NextCue,
        TemporyBPM,
        Priority,
        FadeShapeSizeWithLevel,
        FadeShapeSpeedWithLevel,
        ReleaseTime,
        SpeedMultiplier,
        FlashInTime,
        FlashOutTime
    }
}
