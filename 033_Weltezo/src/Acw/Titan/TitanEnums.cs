using System;



namespace Weltezo.Acw.Titan {
    /// <summary>
    /// Enumeration used by AcwCueController to specify the mode an engine is operating in - used internally only as different 
    /// cue types have different functions
    /// </summary>
    public enum AcwCueMode {
        /// <summary>
        /// Negative so None stays apart from the numbered modes. The named modes start at 1001,
        /// well clear of them.
        /// </summary>
        None = -1,
        Mode0 = 0,  // General are
        Mode1 = 1,  // Cue control from command window eg Cue 1/1/1 - this mode will be chosen by default anyway
        Mode2 = 2,
        Mode3 = 3,
        ModePalette = 1001,
        ModeCueList = 1002,
        ModeChase = 1003,
        Normal,
        CrossFade,
        Latched,
        AUTO_DOWNSTREAM,
        Cue,
        CueHTP_Inhibitive,
        CueLTP_Tracking,
        CueLTP_TrackingInhibitive,
        Tracking,
        Relative
    }
    /// <summary>
    /// Various mehtods for gorup masters are supplided but disabled can also be selected
    /// </summary>
    public enum AcwGroupMasterType {
        /// <summary>
        /// Disabled is -1, so the default value 0 is ScaleMaster.
        /// </summary>
        Disabled = -1,
        ScaleMaster = 0,
        HTP = 1,
        Limit = 2,
        TakeOver = 3,
        Absolute,
        Monte,
        Normal,
        Handle,
        Special
    }
    /// <summary>
    /// Default priorities available for use when running a leagcy based controller - these are reference only - not explicitly required
    /// </summary>
    public enum AcwDefaultPlaybackPriorities {
        /// <summary>
        /// Steps of 25 from 0 to 75, then 100 and 101 for programmer and highlight, with 125 at the
        /// top.
        /// </summary>
        NoPriority = 0,
        LowPriority = 25,
        MediumPriority = 50,
        HighPriority = 75,
        ProgrammerPriority = 100,
        HighlightPriority = 101,
        MaximumPriority = 125,
        VeryHigh = 90
    }
    /// <summary>
    /// Cue List mode for setting QP or Sub Master style faders - used by cue list controller
    /// </summary>
    public enum AcwCueListFaderControl {
        /// <summary>
        /// NotSet is the default. The rest count on: Normal 1, KillByFader 2, Manual 3.
        /// </summary>
        NotSet = 0,
        /// <summary>
        /// Operates like a submaster - does go to the internal console
        /// </summary>
        Normal,
        /// <summary>
        /// Same as normal but kills when the fader is pulled back to zero
        /// </summary>
        KillByFader,
        /// <summary>
        /// Does not go to zero automatically but must be pulled down manually
        /// </summary>
        Manual,
        Absolute,
        FlipFlop,
        Rubberband,
        TrackPosition,
        BeingLiveFader
    }

    /// <summary>
    /// Different playback chase orders relevent to both chase and cue lists
    /// </summary>
    public enum AcwChasePlayOrder {
        /// <summary>
        /// Values follow declaration order from 0, so Forwards is the default.
        /// </summary>
        Forwards,
        Backwards,
        Bounce,
        Random,
        /// <summary>
        /// Int value = 4
        /// </summary>
        Empty,
        Unknown,
        Loop
    }
    /// <summary>
    /// Settings global manual or none for a chase
    /// </summary>
    public enum AcwChaseGlobalLink {
        /// <summary>
        /// NotUsed is the default, kept apart from an explicit Off.
        /// </summary>
        NotUsed = 0,
        On = 1,
        Off = 2,
        All,
        Cue
    }
    /// <summary>
    /// Settings how shapes will track between chase steps in a cue - only hard values and tracked are avilable as blocked
    /// is not available on render data
    /// AcwCueShapeTracking in the acw envronment
    /// </summary>
    public enum AcwCueShapeTracking {
        /// <summary>
        /// Track the last explicit value
        /// </summary>
        HardValue = 0,
        /// <summary>
        /// Int value = 1
        /// </summary>
        Tracked,
        /// <summary>
        /// Int value = 2
        /// </summary>
        Blocked,
        BlockOnPatch
    }
    /// <summary>
    /// Available sources for calculating timing modes when required to sync with the beat (music)
    /// </summary>
    public enum AcwBeatCountSource {
        /// <summary>
        /// The sources are negative, which leaves None as 0 and the default.
        /// </summary>
        None = 0,
        ChaseSteps = -1,
        Keyframes = -2,
        ShapeSpread = -3,
        Custom = -4,
        TempoValues = -5,
        BeatCount = -6,
        Seconds = -7
    }
    public enum AcwAttributeControl {
        /// <summary>
        /// Enable is 0, so an unset value enables.
        /// </summary>
        Enable = 0,
        Disable = 1,
        Invert = 2
    }
    /// <summary>
    /// Enumeration of different properties of fixture/cue control
    /// </summary>
    public enum AcwFixtureCueControlProperties {
        /// <summary>
        /// 0
        /// </summary>
        Function,
        /// <summary>
        /// 1
        /// </summary>
        FunctionRange,
        /// <summary>
        /// Numbering continues: Delay 2, Fade 3, PaletteId 4, Source 5.
        /// </summary>
        Delay,
        Fade,
        PaletteId,
        Source
    }
    /// <summary>
    /// Mapping types from one domain to another
    /// </summary>
    public enum AcwExchangeMappingType {
        /// <summary>
        /// NoMappingType is 0 and the default. RGBColourMappingType is 4.
        /// </summary>
        NoMappingType,
        NormalMappingType,
        MultiSourceMappingType,
        SpecificRangeMappingType,
        RGBColourMappingType,
        MultiSourceRange,
        Relative
    }
    // A semicolon after an enum body is allowed and has no effect.
    ;
    public enum AcwMatchingType {
        /// <summary>
        /// Unmapped is -1, so NoMatchingType is 0 and the rest count up to
        /// Fixed at 5.
        /// </summary>
        Unmapped = -1,
        NoMatchingType,
        CombineSources,
        FindBestMatch,
        ColourModel,
        PreferPreviousColourModel,
        Fixed
    }
    ;
    /// <summary>
    /// identifies between values relative to pixel dimenssions against percentages of the screen size
    /// </summary>
    public enum AcwLocateMode {
        Normal,
        InvertedColour,
        Black,
        White
    }
    /// <summary>
    /// Percentage is 0 and so the default.
    /// </summary>
    public enum AcwLinkOffsetType {
        /// <summary>
        /// Offset is calcualted based on a percentage of the chase length (10-90)
        /// </summary>
        Percentage,
        /// <summary>
        /// Offset is calculated based on a a fixed time in seconds
        /// </summary>
        Seconds
    }
    /// <summary>
    /// Describes the direction of the fade - fading up or down or none being crossfaded
    /// </summary>
    public enum AcwFadeDirection {
        /// <summary>
        /// Int value = -1
        /// </summary>
        Down = -1,
        /// <summary>
        /// Int value = 0
        /// </summary>
        None,
        /// <summary>
        /// Int value = 1
        /// </summary>
        Up
    }
    /// <summary>
    /// Provides a range of filtering on how dmx nodes are returned
    /// </summary>
    public enum AcwDmxNodeFilter {
        /// <summary>
        /// Nodes that are actively available based on determination of the data streaming system
        /// </summary>
        Available,
        /// <summary>
        /// Connected is 1 and All is 2.
        /// </summary>
        Connected,
        All,
        /// <summary>
        /// The output ports only.
        /// </summary>
        Outputs,
        Local,
        DfeNodes,
        ProcessingNodes,
        DmxNode
    }
    /// <summary>
    /// Commands that can be appled to the TitanOne display engine via the Api command buffer
    /// </summary>
    /// <exclude/>
    public enum AcwEngineQueueCommands {
        /// <summary>
        /// Values are implicit by position from None at 0, so inserting or reordering members
        /// changes the number of every later member.
        /// </summary>
        None,
        LoadPlayback,
        LoadPalette,
        KillPlayback,
        ReleasePlayback,
        PausePlayback,
        ContinuePlayback,
        SnapPlaybackCue,
        InstateCue,
        /// <summary>
        /// Not supported - use go back/fire cue - around since Xig days
        /// </summary>
        SnapNextPlayback,
        SnapBackPlayback,
        ReviewLivePlaybackCue,
        FireNextPlaybackCue,
        SetNextCue,
        PreloadPlayback,
        /// <summary>
        /// Kills the preload regardless of it being primed or run by the go buttn - this is a forced kill
        /// </summary>
        KillPreload,
        /// <summary>
        /// Link a playback and cue together
        /// </summary>
        PlaybackCueLink,
        /// <summary>
        /// Playback has completed a fade in
        /// </summary>
        PlaybackFadeInComplete,
        /// <summary>
        /// Playback has completed a fade out and is now killed
        /// </summary>
        PlaybackFadeOutComplete,
        /// <summary>
        /// Set the playback to pending kill by its fader
        /// </summary>
        SetPlaybackPendingKill,
        /// <summary>
        /// Set the playback level
        /// </summary>
        SetPlaybackLevel,
        /// <summary>
        /// ApplyQuickPalette is 21.
        /// </summary>
        ApplyQuickPalette,
        /// <summary>
        /// Stop all cues from running
        /// </summary>
        TimelinePause,
        /// <summary>
        /// Start all paused cues
        /// </summary>
        TimelinePlay,
        /// <summary>
        /// Reset the timeline back to 0
        /// </summary>
        TimelineReset,
        /// <summary>
        /// At 25.
        /// </summary>
        SetManualCrossfadeLevel,
        Fire,
        GotoCue,
        PlaybackStart,
        KeypadPlaybackStart,
        PlaybackAndForceStart,
        PlaybackStop,
        WaitForGo,
        FinishPlayback,
        FireCues
    }
    /// <summary>
    /// Categories used when writing to the event log
    /// </summary>
    public enum AcwEventLogCategory {
        /// <summary>
        /// Explicit values keep each category's number fixed even if members are reordered.
        /// </summary>
        General = 0,
        TitanNet = 1,
        Output = 2,
        Hardware = 3,
        Power = 4,
        Processing = 5,
        Show = 6,
        Personality = 7,
        Screens = 8,
        Consoles = 9,
        Security = 10,
        Devices = 11,
        CITP = 12,
        Unknown = 13
    }
    /// <summary>
    /// When loading a playback - certain fader types will automatically load them - this is used to find what actually happened
    /// </summary>
    public enum AcwLoadPlaybackResults {
        /// <summary>
        /// Int value = 0
        /// </summary>
        NotLoaded = 0,
        /// <summary>
        /// Int value = 1
        /// </summary>
        Loaded = 1,
        /// <summary>
        /// Int value = 2
        /// </summary>
        AlreadyLoaded = 2
    }

    /// <summary>
    /// These values are used in the live output environment when running group masters
    /// </summary>
    public enum AcwDeviceMode {
        /// <summary>
        /// Explicit values. None is 0 and the default.
        /// </summary>
        None = 0,
        Master = 1,
        Backup = 2,
        Remote = 3,
        Slave = 4,
        SlaveAndBackup = 5,
        Dormant = 6,
        Processor = 7,
        Client = 8,
        Full = 9,
        MasterBackups = 10,
        Offline = 11,
        // a panel with no engine of its own (a remote's device information)
        PanelOnly = 12
    }

    public enum AcwFixtureOutputRegion {
        /// <summary>
        /// FullScreen is 0 and the default. AllCorners is 5.
        /// </summary>
        FullScreen,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        AllCorners
    }

    /// <summary>
    /// None and Native are both 0. Later members count on from Native: Fill 1, Uniform 2,
    /// UniformToFill 3, FillWidth 4, FillHeight 5. Because two names share 0, which name ToString
    /// returns for 0 is not defined.
    /// </summary>
    public enum AcwGraphicStretchMode {
        /// <summary>
        /// Keeps the image in its native size
        /// </summary>
        None,
        /// <summary>
        /// Keeps the image in its native size - maybe custered or rotated though
        /// </summary>
        Native = 0,
        /// <summary>
        /// Resizes the image to fill the specified area without maintaining the original aspect ratio
        /// </summary>
        Fill,
        /// <summary>
        /// Keeps the image square and resizes it to fit the smallest size inside the provided space - image will be centered in the space
        /// this is the default mode of an undistorted image
        /// </summary>
        Uniform,
        /// <summary>
        /// Keeps the image square and resized it to fit the largest size within the provided space - image will be centered in the space
        /// </summary>
        UniformToFill,
        /// <summary>
        /// Stretches the image so it fills the width of the draw area
        /// </summary>
        FillWidth,
        /// <summary>
        /// Stretches the image so it films the height of the draw area
        /// </summary>
        FillHeight,
    }

}
