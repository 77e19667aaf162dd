/*
 * Passed to IDmx.SetMergeMethod; None, being zero, is the default.
 */
namespace Weltezo.Acw.UsbExpert.Dmx
{
    public enum DmxMergeMethod
    {
        None,
        Arbitration,
        LatestTakesPrecedence,
        HighestTakesPrecedence
    }
}
