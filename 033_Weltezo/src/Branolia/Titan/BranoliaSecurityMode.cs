/*
 * Security states with implicit values counting from 0 at SecurityStartup; inserting a member
 * shifts the number of every member after it.
 */
namespace Weltezo.Branolia.Titan
{
    #region SecurityMode

    public enum BranoliaSecurityMode
    {
        SecurityStartup,
        SecurityLicenseRequired,
        SecurityLicenseExpired,
        SecurityLicenseConfigError,
        SecurityDongleRequired,
        SecurityOfflineMode,
        SecurityDongleActive,
        SecurityTitanOneActive,
        SecurityDebug,
        SecurityLoading,
    }

    #endregion
}
