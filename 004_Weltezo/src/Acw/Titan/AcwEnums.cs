using Weltezo.Acw.Dfe.PixelMapper;
using System;
using System.Linq;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The single bits combine, so a test for a combined comparison must check each bit rather than
    /// compare for equality.
    /// </summary>
    [Flags]
    public enum AcwComparison
    {
        None               = 0,
        LessThan           = 1,
        GreaterThan        = 2,
        EqualTo            = 4,
        /// <summary>
        /// LessThan plus EqualTo gives 5, the same value as LessThan | EqualTo, because the two
        /// bits do not overlap.
        /// </summary>
        LessThanOrEqual    = LessThan + EqualTo,
        GreaterThanOrEqual = GreaterThan + EqualTo,
        /// <summary>
        /// NotEqual is LessThan | GreaterThan, which is 3, and carries no EqualTo bit.
        /// </summary>
        NotEqual           = LessThan + GreaterThan,
    }

    /// <summary>
    /// Bits combine; LTP and HTP are separate bits, so a value can hold both.
    /// </summary>
    [Flags]
    public enum AcwXFadeType
    {
        None = 0,
        LTP = 1,
        HTP = 2,
        OwnPlaybackFades = 4,
        ByChannel = 8,
        AllFixtures = 16,
    }

    public enum FadeEngineEvents
    {
        FixtureNotification = 0,
        ControlNotification = 1,
        ControlFunctionNotification = 2,
        ControlTimesNotification = 3,
        ProgrammerNotification = 4,
        PlaybackNotification = 5,
        FixtureCueAttributeGroupNotification = 6,
        DmxLineChange = 7,
        PlaybackFixtureCueNotification = 8,
        ShapeNotification = 9,
        ShapeFixtureNotification = 10,
        KeyFrameShapeNotification = 11,
        MoveInDarkNotification = 12,
        GroupNotification = 13,
        ClientNotification = 14,
        AdvanceFadeComplete = 15,
        LoadProgressNotification = 16,
        MediaNotification = 17,
    }

    /// <summary>
    /// Options to construct how the copy function should treat tracking
    /// for the target shape. Any existing shapes
    /// may have their tracking flag altered.
    /// None		- Do not alter the shape tracking after it
    ///				  is created and added to a fixture.
    /// SetTrackingHidden - The shape will have its tracking flag
    ///				  set to hidden (Hide) so that its keyframe
    ///				  state will not be tracked by a palette with
    ///				  inaccurate information for the track as target
    ///				  step rather than patch per channel.
    /// RemoveTrackingHidden - The shape will have its tracking flag
    ///				  set to not hidden so that its keyframe values
    ///				  are tracked by a palette with the correct information
    ///				  for tracking by patch per channel.
    /// </summary>
    public enum CopyShapeTrackingOptions
    {
        // Do not remove shape tracking when copying shapes.
        None,
        // When copying shapes, the new shape will add the 'hidden' flag
        // so that the track state is not tracked if another copy of the shape
        // is made onto the fixture.
        SetTrackingHidden,
        // When copying shapes with the hidden flag set from the above
        // option, the tracking hidden will be removed so that the shape
        // states are tracked by palettes.
        RemoveTrackingHidden
    }

    /// <summary>
    /// Options for the update cues command.
    ///	These options can be combined.
    /// </summary>
    [Flags]
    public enum AcwUpdateCueOptions
    {
        None               = 0,
        Programmer         = 1,
        UnionControls      = 2,
        SuppressCellControls = 4
    }

    /// <summary>
    /// DatabaseSync mode should be used to inform the engine/os what type of send has been requested.
    /// Either a load from an empty state,  a sync of the fixtures in the library,  or a full sync of the 
    /// fixtures and the show data ( libraries and shows ).
    /// </summary>
    public enum DatabaseSyncMode
    {
        /// <summary>
        /// The unnamed members take the values 0, 1, 2 and 3 in order, so adding or moving a member
        /// renumbers the ones after it and the aliases that follow.
        /// </summary>
        LoadFromEmpty,
        SyncFixtures,
        SyncFixturesAndData,
        //Specific to SynchRepatch
        Import,
        //Aliases With No Value -Specific to Lumos
        LoadShow = LoadFromEmpty,
        /// <summary>
        /// AddLines, RemoveLines and Repatch all equal SyncFixtures, so a switch cannot tell them
        /// apart and cannot list them as separate cases.
        /// </summary>
        AddLines = SyncFixtures,
        RemoveLines = SyncFixtures,
        Repatch = SyncFixtures,
    }

    /// <summary>
    /// Passed to Fire/Refire of Cues, Palettes and Custom Groups.
    /// </summary>
    [Flags]
    public enum AcwFireCueType
    {
        /// <summary>
        /// The Fire values are bits 1, 2, 4 and 8; the combined members below are sums of these
        /// bits, so none of them may share a bit.
        /// </summary>
        FireCueHtp = 1,
        FireCueLtp = 2,
        FireCueEffects = 4,
        FireCueNewHtpChannelsOnly = 8,//Future use

        /// <summary>
        /// Refire is declared further down, but the name still resolves here: 4 + 2 + 32 gives 38.
        /// </summary>
        RefireCueLtpAndEffects = FireCueEffects + FireCueLtp + Refire,
        
        FireCueHtpAndLtp = FireCueHtp + FireCueLtp + FireCueEffects,
        FireCueHtpAndLtpNoEffects = FireCueHtp + FireCueLtp,
        FireCueNewHtpChannels = FireCueNewHtpChannelsOnly + FireCueEffects,
        /// <summary>
        /// 24 is 8 + 16; no member is named for the 16 bit.
        /// </summary>
        FireCueNewHtpLtpChannels = 24,
        FireCueNewHtpLtpChannelsAndEffects = FireCueNewHtpLtpChannels + FireCueEffects,
        FireCueHtpAndEffects = FireCueHtp + FireCueEffects,

        Refire = 32,

        RefireCueHtpAndEffects = FireCueEffects + FireCueHtp + Refire,
        RefireAll = FireCueEffects + FireCueHtp + FireCueLtp + Refire,

        WithoutLinks = 64,
        
        IgnoreOldManualCues = 128,

        /// <summary>
        /// WithoutLinks plus IgnoreOldManualCues gives 192; these bits change how firing behaves
        /// rather than which kind of fire is done.
        /// </summary>
        TypeFlagsToIgnoreOnFire = WithoutLinks + IgnoreOldManualCues,
    }

    /// <summary>
    /// CleanShowReport message type. Used to filter messages for specific features.
    /// e.g Fix Control Source missing does not include Unrelated Shapes (Shapes connected to a fixture but not a step) as this is a 
    /// larger refactoring of relatedness.
    /// Unused messages specific to CleanShow/Role-Control-FixturedControl included - so as not to repurpose this enum.
    /// </summary>
    public enum CleanShowReportType : byte
    {
        //FixedControl 
        FixControlSourceMissingPlayback,
        //RoleControl
        PrunedUnrelatedShape,
        //Used in CleanShow. Not specific to a feature
        RemovedCueControlInvalidValue,
        //Used in CleanShow. Not specific to a feature
        RemovedBrokenPaletteReference,
    }
}
