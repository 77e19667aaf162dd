namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Properties of a DMX node (DmxNodeInformation.Properties).
    /// </summary>
    public enum DmxNodeProperties
    {
        Universe,
        UniverseNumber,
        PhysicalPort,
        PhysicalPortNumber,
        PhysicalLabel,
        RdmEndpoint,
        ExpertDmxPanelPortNumber
    }
}
