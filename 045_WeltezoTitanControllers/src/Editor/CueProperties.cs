/*
 * Cue property identifiers: Other (-2) and None (-1) are negative, and the real properties count
 * up from CueNumber at 1.
 */
namespace Weltezo.Titan.Controllers.Editor
{
    public enum CueProperties
    {
        Other = -2,
        None = -1,
        CueNumber = 1,
        Legend,
        DelayIn,
        FadeIn,
        DelayOut,
        FadeOut,
        LinkOffset,
        LinkOffsetType,
        FixtureOverlap,
        Link,
        Preload,
        Curve,
        Autoload,
        MacroLinks,
        Timecode,
        Notes,
        Mode,
        Tracking,
        MoveInDark,
        MoveInDarkTrigger,
        MoveInDarkInhibit,
        MoveInDarkDelay,
        MoveInDarkFade,
        AutoloadDelay,
        AutoloadFade,
        AutoloadFadeOut,
        Disabled,
        /// <summary>
        /// SpeedMultiplier ends the list at 28; values after CueNumber are implicit, so inserting a
        /// member renumbers every later one.
        /// </summary>
        SpeedMultiplier
    }
}
