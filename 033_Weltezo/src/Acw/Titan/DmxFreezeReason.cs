/*
 * Freeze reasons numbered from System = 0 to Dormant = 4, so the default is System.
 */
namespace Weltezo.Acw.Titan
{ 
	public enum DmxFreezeReason
	{
		System,
		User,
		Show,
		Backup,
		Dormant
	}
}
