namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The kind of a DMX node or module; ModuleId is its number.
    /// </summary>
    public enum DmxNodeTypes
    {
        None,
        ExpertDmx,
        ArtNet,
        SacnOutput,
        DmxBnc,
        LocalDmx,
        ObvolinTvBreakout,
        RdmNetEndpoint,
        MaStream,
        TitanNet,
        TitanWing,
        LiveDmx,
        PhyiscalOut,
        LIVE_DMX_LEVELS = 256,
        LIVE_DMX_OVERRIDES = 512,
    }
}
