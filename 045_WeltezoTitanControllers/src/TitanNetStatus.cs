/*
 * Network status codes, with Ok (0) as the default.
 */
namespace Weltezo.Titan.Controllers
{
    public enum TitanNetStatus
    {
        Ok,
        NodeLost,
        NodeClockSyncError,
        NodeDiskFull
    }
}
