/*
 * Roles are numbered from Master = 0, and None is 8, so a default field holds Master.
 */
namespace Weltezo.Acw.Titan
{ 
	public enum AcwShowSectionRoles
	{
		Master, Backup, Slave, MultiMaster, Visualiser, Controller, Monitor, Remote, None, TitanShowSectionClient, Web
	}
}
