/*
 * Defines the enumerations shared across the controllers for desk modes, key actions, playback
 * view columns, record types, repatching, masks and timeline wheel views. Most members have
 * explicit numeric values, and several sets skip numbers or start above zero. GetInfoOptions is a
 * bit-flag set meant to be combined. KeyMode carries Description attributes holding display text
 * that differs from the member names.
 */
using System;
using System.ComponentModel;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// The numbers jump from 1 to 3, so the value 2 has no name in this enum.
    /// </summary>
    public enum ABMasterFaderOptions
    {
        ManualCommit = 0,
        AutoCommit = 1,
        AutoCommitAndInvert = 3,
    }

    /// <summary>
    /// None is 0, which is also the default value of the enum.
    /// </summary>
    public enum AddRemoveFixtureError
    {
        None = 0,
        EmptyShape = 1,
    }

    public enum AttributeBankNames
    {
        All = 0,
        Intensity = 1,
        Shutter = 2,
        Position = 3,
        Colour = 4,
        ColourMix = 5,
        Gobo1 = 6,
        Gobo2 = 7,
        Beam = 8,
        Effect = 9,
        Special = 10,
        FX = 11,
        Orientation = 12,
        Rotate = 13,
        Unclassified = 14,
    }

    public enum AttributeElement
    {
        Level = 0,
        Fade = 1,
        Delay = 2,
        Visualiser = 3,
        Shape = 4,
    }

    /// <summary>
    /// Both equals Chases | CueLists numerically (1 | 2 = 3), although the enum is not marked with
    /// Flags.
    /// </summary>
    public enum AutoConnectPlaybacks
    {
        None = 0,
        Chases = 1,
        CueLists = 2,
        Both = 3,
    }

    public enum ControlAttribute
    {
        Value = 0,
        Fade = 1,
        Delay = 2,
    }

    public enum CopySelectionType
    {
        CopyExistingSelection = 0,
        WipeSelection = 1,
        RestorePreviousSelection = 2,
        CopyAndShiftSelection = 3,
        None = 4,
        MergeBothSelections = 5,
    }

    /// <summary>
    /// Numbering starts at 1, so default(CueListSecondaryFaderMode), which is 0, has no name.
    /// </summary>
    public enum CueListSecondaryFaderMode
    {
        EffectRateMultiplier = 1,
        ManualCrossfade = 2,
    }

    public enum DeskMode
    {
        System = 0,
        Run = 1,
        Program = 2,
        Loading = 3,
        LoadError = 4,
        Locked = 5,
        TitanNetLoadError = 6,
        TitanNetSessionConnectionError = 7,
        Backup = 8,
        Licensing = 9,
        LicenseAgreement = 10,
        Startup = 11,
        Extended = 12,
        Initialising = 13,
        PanelError = 14,
        Saving = 15,
        Boot = 16,
    }

    public enum ExchangeMappingWheelUpdateType
    {
        NudgeUp = 0,
        NudgeDown = 1,
        WheelMove = 2,
        SetValue = 3,
    }

    /// <summary>
    /// The profiles use negative values. Global is -5 even though it is listed after -6 and -7,
    /// because source order does not change explicit values.
    /// </summary>
    public enum FactoryProfiles
    {
        Default = 0,
        Run = -1,
        Program = -2,
        System = -3,
        Takeover = -4,
        Theatre = -6,
        NightClub = -7,
        Global = -5,
    }

    public enum FixtureActions
    {
        None = 0,
        Move = 1,
        Scale = 2,
        Rotate = 3,
    }

    public enum FixtureFunctionTypes
    {
        None = 0,
        Fixed = 1,
        Percentage = 2,
        Value = 3,
    }

    public enum FixtureOverlay
    {
        Off = 0,
        Translucent = 1,
        On = 2,
    }

    /// <summary>
    /// Each member is a distinct power of two, so options can be combined. For example,
    /// ForceAsyncUpdate | GetBigWaveforms = 8 | 16 = 24.
    /// </summary>
    [Flags]
    public enum GetInfoOptions
    {
        None = 0,
        IgnoreForceAsyncUpdate = 1,
        GetOnStaleDoesNotTriggerAsyncUpdate = 2,
        ForceSyncUpdateOnStale = 4,
        ForceAsyncUpdate = 8,
        GetBigWaveforms = 16,
        GetSmallWaveforms = 32,
    }

    public enum GroupLayoutMode
    {
        Rectangle = 0,
        Oval = 1,
        Triangle = 2,
    }

    /// <summary>
    /// Global and Fixed follow the five size steps, so ordering by value only ranks Tiny to Huge.
    /// </summary>
    public enum HandleButtonSize
    {
        Tiny = 0,
        Small = 1,
        Normal = 2,
        Large = 3,
        Huge = 4,
        Global = 5,
        Fixed = 6,
    }

    /// <summary>
    /// Description attributes from System.ComponentModel hold display text that can differ from the
    /// member name. For example, CutToLive is labelled "Snap To Next" and Discard is labelled
    /// "Reset".
    /// </summary>
    public enum KeyMode
    {
        Disabled = 0,
        Select = 1,
        [Description("Select Touch")]
        SelectTouch = 2,
        Flash = 3,
        [Description("Flash Fixtures")]
        FlashFixtures = 4,
        [Description("Flash and Go")]
        FlashGo = 5,
        FlashOff = 6,
        [Description("Timed Flash")]
        FlashTimed = 7,
        [Description("Timed Flash and Go")]
        FlashTimedGo = 8,
        [Description("Flash Fader")]
        FlashFader = 9,
        [Description("Timed Flash Fader")]
        TimedFlashFader = 10,
        Swop = 11,
        [Description("Swop Fixtures")]
        SwopFixtures = 12,
        Latch = 13,
        Go = 14,
        Stop = 15,
        Preload = 16,
        Connect = 17,
        [Description("Tap Tempo")]
        TapTempo = 18,
        [Description("Next Cue -")]
        NextStepBack = 19,
        [Description("Next Cue +")]
        NextStepForward = 20,
        Review = 21,
        [Description("Snap To Next")]
        CutToLive = 22,
        [Description("Record Cue")]
        RecordStep = 23,
        [Description("Snap Back")]
        SnapBack = 24,
        [Description("Go Back")]
        GoBack = 25,
        [Description("Nudge Up")]
        NudgeUp = 26,
        [Description("Nudge Down")]
        NudgeDown = 27,
        Release = 28,
        [Description("Set Next")]
        SetNext = 29,
        [Description("Exit")]
        ExitDiscardABMode = 30,
        [Description("Enter")]
        EnterABMode = 31,
        [Description("Commit")]
        Commit = 32,
        [Description("Commit & Exit")]
        CommitExit = 33,
        [Description("Enter/Exit")]
        EnterExitDiscard = 34,
        [Description("Enter/Commit")]
        EnterCommitABMode = 35,
        [Description("Select If")]
        SelectIf = 36,
        [Description("Reset Multiplier")]
        ResetMultiplier = 37,
        [Description("Multiplier ×2")]
        DoubleMultiplier = 38,
        [Description("Multiplier /2")]
        HalfMultiplier = 39,
        [Description("Freeze")]
        ZeroMultiplier = 40,
        [Description("Play/Restart")]
        PlayRestart = 41,
        [Description("Pause/Resume")]
        PauseResume = 42,
        [Description("Restart")]
        Restart = 43,
        [Description("Skip Forward")]
        SkipFwd = 44,
        [Description("Skip Backward")]
        SkipBack = 45,
        [Description("Play From Cursor")]
        PlayFromCursor = 46,
        [Description("Reset")]
        Discard = 47,
        DBO = 48,
    }

    public enum KeyType
    {
        Flash = 0,
        Swop = 1,
        Black = 2,
        Touch = 3,
        SelectTouch = 4,
        Any = 5,
    }

    public enum MaskStates
    {
        Include = 0,
        IncludeAll = 1,
        IncludeProgrammer = 2,
        Exclude = 3,
    }

    /// <summary>
    /// Values skip from 6 to 10, so each value equals its count and 7 to 9 have no name.
    /// </summary>
    public enum MasterScale
    {
        None = 0,
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6,
        Ten = 10,
    }

    public enum MergeReplaceSettings
    {
        AlwaysMerge = 0,
        PalettesAlwaysMerge = 1,
        AlwaysPrompt = 2,
    }

    /// <summary>
    /// Starts at 1, so the default value 0 has no name.
    /// </summary>
    public enum NumberStyleOptions
    {
        Precise = 1,
        Rounded = 2,
        Dynamic = 3,
    }

    public enum PixelMapDisplayMode
    {
        Auto = 0,
        Accuracy = 1,
        Performance = 2,
    }

    /// <summary>
    /// Columns are numbered consecutively from 0 to 23. None uses -1, which lies outside that run.
    /// </summary>
    public enum PlaybackViewColumnIds
    {
        None = -1,
        Legend = 0,
        DelayIn = 1,
        FadeIn = 2,
        DelayOut = 3,
        FadeOut = 4,
        FixtureOverlap = 5,
        Link = 6,
        LinkOffset = 7,
        MoveInDark = 8,
        MoveInDarkInhibit = 9,
        MoveInDarkDelay = 10,
        MoveInDarkFade = 11,
        Curve = 12,
        Tracking = 13,
        Autoload = 14,
        AutoloadTimes = 15,
        Timecode = 16,
        Notes = 17,
        Macros = 18,
        ViewCue = 19,
        ViewShapes = 20,
        ViewPixelEffect = 21,
        Disabled = 22,
        SpeedMultiplier = 23,
    }

    public enum PlaybackViewFilterFactoryType
    {
        None = 0,
        All = 1,
        Times = 2,
        AllTypes = 3,
    }

    public enum ProgrammerChangeEventTypes
    {
        Undo = 0,
        Redo = 1,
        Restore = 2,
        Select = 3,
        Blind = 4,
        Initialise = 5,
        KeyFrameSelect = 6,
    }

    /// <summary>
    /// Starts at 1, so the default value 0 has no name.
    /// </summary>
    public enum RecordCueMode
    {
        RecordCueModeProgrammer = 1,
        RecordCueModeFixture = 2,
        RecordCueModeStage = 3,
        RecordCueModeMask = 4,
        RecordCueModeQuickBuild = 5,
    }

    public enum RecordType
    {
        None = 0,
        PlaybackCue = 1,
        PlaybackChase = 2,
        PlaybackCueList = 3,
        Timeline = 4,
    }

    public enum ReleaseHandleGroupMode
    {
        SpecifiedGroupAnyPage = 0,
        SpecifiedGroupCurrentPage = 1,
        SpecifedGroupExceptCurrentPage = 2,
        AllLocationsExceptSpecifiedGroupCurrentPage = 3,
        AllLocationsNotCurrentPage = 4,
    }

    public enum RepatchMode
    {
        RetainLayout = 0,
        BunchUp = 1,
        BunchUpOffset = 2,
    }

    public enum RepatchOption
    {
        RepatchFixture = 0,
        SwapFixture = 1,
    }

    // Timeline
    public enum TimelineWheelViewPropertyTypes
    {
        /// <summary>
        /// No explicit values are given here, so None is 0 and is also the default of the enum.
        /// </summary>
        None,
        Integer,
        Percentage,
        AbsoluteTime,
        SnappableTime,
        CursorTime,
        RelativeTime,
        FadeTime
    }

    public enum TimelineWheelViews
    {
        /// <summary>
        /// None is implicitly 0, and the remaining views count up from 1 in listed order.
        /// </summary>
        None,
        StartLengthEnd,
        FadeInFadeOutLevel,
        RepeatsOffset,
        Position,
        CursorPosition,
        CurrentTime,
        ScrollZoom,
        Connected
    }

    public enum TimelineTrackViewMode
    {
        /// <summary>
        /// Collapsed is 0 and is therefore the default mode.
        /// </summary>
        Collapsed,
        Compact,
        Full
    }
}
