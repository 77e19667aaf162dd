/*
 * Playback view column identifiers numbered 0 to 23 by declaration order. Unlike CueProperties,
 * there are no negative sentinels, and Legend is 0 rather than 1.
 */
namespace Weltezo.Titan.Controllers
{
    public enum PlaybackViewColumnIds
    {
        Legend,
        DelayIn,
        FadeIn,
        DelayOut,
        FadeOut,
        FixtureOverlap,
        Link,
        LinkOffset,
        MoveInDark,
        MoveInDarkInhibit,
        MoveInDarkDelay,
        MoveInDarkFade,
        Curve,
        Tracking,
        Autoload,
        AutoloadTimes,
        Timecode,
        Notes,
        Macros,
        ViewCue,
        ViewShapes,
        ViewPixelEffect,
        Disabled,
        SpeedMultiplier
    }
}
