/*
 * Declares delegate signatures and enumerations shared across the controllers: callbacks taking
 * handles, user numbers, property IDs, Titan ID lists or strings, the editable cue and playback
 * properties, and swap, tempo and network status options. Both property enums reserve -2 for Other
 * and -1 for None and number real properties from 1, each later member one more than the one
 * before. SwapError and TempoUnitsSettings pin their values explicitly; the other enums count from
 * zero.
 */
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.DataConversion;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Editor.HandleOptions;
using Weltezo.Titan.Controllers.Editor.Playbacks;
using Weltezo.Titan.Controllers.Editor.Programmer.BlindPlayback;
using Weltezo.Titan.Controllers.Editor.Programmer.Doc;
using Weltezo.Titan.Controllers.Editor.Programmer.DynamicPalettes;
using Weltezo.Titan.Controllers.Editor.Programmer.Handle;
using Weltezo.Titan.Controllers.Editor.Programmer.IPlease;
using Weltezo.Titan.Controllers.Editor.Programmer.Patch;
using Weltezo.Titan.Controllers.Editor.Programmer.Preview;
using Weltezo.Titan.Controllers.Editor.Programmer.Visualiser;
using Weltezo.Titan.Controllers.Editor.Reporter;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Editor.Surfaces;
using Weltezo.Titan.Controllers.Editor.Timecode;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Programmer;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.Controllers.TimeCode.Timecode.client;
using Weltezo.Titan.Controllers.Undo;

using System.Collections.Generic;

namespace Weltezo.Titan.Controllers
{
    public delegate void TwoItemHandlesHandler( Handle firstHandle, Handle secondHandle );
    public delegate void UnfoldHandler( Handle item, string group );
    /// <summary>
    /// StringUserNumberHandler and UserNumberStringHandler take the same two types in opposite
    /// order, so a method fits only one of them.
    /// </summary>
    public delegate void StringUserNumberHandler( string propertyId, AcwUserNumber userNumber );
    public delegate void UserNumberStringHandler( AcwUserNumber userNumber, string propertyId );
    public delegate void UserNumberHandler( AcwUserNumber userNumber );
    public delegate void TitanIdListHandler( IEnumerable<int> titanIds );
    /// <summary>
    /// Unlike every other delegate here, this one returns a value, the section client data.
    /// </summary>
    public delegate Acw.Titan.SectionClientData SaveShowSectionHandler();
    public delegate void StringHandler(string index);
    public delegate void StringBooleanHandler(string index, bool flag);
    public delegate void StringBooleanBooleanHandler(string index, bool flag, bool secondFlag);
    public delegate void RollerPlaybackPageHandler(string group, float value);
}

namespace Weltezo.Titan.Controllers.Editor
{
    // Playback, Cue etc
    /// <summary>
    /// Properties that can be edited on a cue.
    /// </summary>
    public enum CueProperties
    {
        /// <summary>
        /// Negative values keep these non-property cases apart from real properties; no member is
        /// zero, so default(CueProperties) matches no named member.
        /// </summary>
        Other = -2,
        None = -1,

        CueNumber = 1,
        /// <summary>
        /// Members without an explicit value count on from CueNumber: Legend is 2, DelayIn 3, and
        /// so on up to SpeedMultiplier at 28.
        /// </summary>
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
        SpeedMultiplier
    }

    public enum ControlTimes
    {
        /// <summary>
        /// There is no Flags attribute; a combined value such as Delay | Fade, which is 3, matches
        /// no member.
        /// </summary>
        None = 0,
        Delay = 1,
        Fade = 2
    }

    public enum EditorPlaybackProperties
    {
        Other = -2,
        None = -1,

        /// <summary>
        /// Counting on from Legend = 1, SpeedMultiplier is 21 and FlashOutTime 23, while
        /// CueProperties.SpeedMultiplier is 28, so values cannot be cast between the two enums.
        /// </summary>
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
        PlaybackEffectSpeedMultiplier,
        ReleaseTime,
        SpeedMultiplier,
        FlashInTime,
        FlashOutTime,
    }
}

namespace Weltezo.Titan.Controllers
{
    public enum SwapOption
    {
        /// <summary>
        /// OneForOne is the zero value and so the default.
        /// </summary>
        OneForOne,
        RetainLayout
    }

    public enum SwapError
    {
        /// <summary>
        /// NoError is pinned at zero so a default SwapError means no error.
        /// </summary>
        NoError = 0,
        OverlappedFixture
    }


    public enum TempoUnitsSettings
    {
        /// <summary>
        /// Values start at 1, so default(TempoUnitsSettings), which is zero, matches neither
        /// member.
        /// </summary>
        BPM = 1,
        Seconds = 2
    }

    public enum TitanNetStatus
    {
        /// <summary>
        /// Ok is the zero value, so an unset status reads as Ok.
        /// </summary>
        Ok,
        NodeLost,
        NodeClockSyncError,
        NodeDiskFull
    }
}
