/*
 * Returned by IHub.Status; Unknown, being zero, is the default.
 */
namespace Weltezo.Acw.UsbExpert
{
    public enum HubStatus
    {
        Unknown,
        Ok,
        Error,
        NotLicensed,
        UsbDriverError
    }
}
