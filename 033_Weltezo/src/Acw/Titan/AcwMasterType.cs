/*
 * Lists the kinds of console master as a plain enum whose values count up from zero in declaration
 * order.
 */
namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The kind of master a console master belongs to (see MasterTypeExtensions).
    /// </summary>
    public enum AcwMasterType
    {
        /// <summary>
        /// None is 0, the default of an unset value; each later member takes the next integer, so
        /// inserting a member renumbers all that follow it.
        /// </summary>
        None,
        GrandMaster,
        PlaybackMaster,
        PresetMaster,
        FlashMaster,
        SwopMaster,
        SizeMaster,
        SizeGrandMaster,
        RateMaster,
        RateGrandMaster,
        BPMMaster,
        ABMaster,
        VideoMaster,
        LocalMaster,
        DecimalMaster,
        Surface,
        BoardMaster,
        FirstIntensityMaster,
        speedMaster,
        rateTapOnlyMaster,
        shutterMaster,
        eightBitMaster,
        sixteenBitMaster,
        GoboGroup,
        ColourGroup,
        Auto,
        LargeWheel,
    }
}
