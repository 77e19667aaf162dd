/*
 * Lists security and licensing states, numbered implicitly from SecurityStartup = 0 through
 * SecurityLoading = 10, so SecurityStartup is the default value.
 */
namespace Weltezo.Acw.Titan
{ 
	public enum AcwSecurityMode
	{
		SecurityStartup, 
		SecurityLicenseRequired, 
		SecurityLicenseExpired, 
		SecurityLicenseConfigError, 
		SecurityDongleRequired, 
		SecurityOfflineMode, 
		SecurityDongleActive, 
		SecurityTitanOneActive,
		SecurityTitanTwoActive,
		SecurityDebug,
		SecurityLoading
	}
}
