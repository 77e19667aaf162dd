namespace Weltezo.Branolia.Titan
{
    #region BranoliaDeviceMode

    /// <summary>
    /// Network Device Modes
    /// </summary>
	public enum BranoliaDeviceMode
	{
        /// <summary>
        /// None is 0, so a mode left unset reads as None rather than as a real role. Values are
        /// explicit, so members can be reordered without renumbering.
        /// </summary>
        None = 0,

        /// <summary>
        /// A Master may or may not have a backup
        /// </summary>
		Master = 1,

        /// <summary>
        /// A Backup may only have a Master
        /// </summary>
		Backup = 2,

        /// <summary>
        /// A Remote can have many Masters or Backups or both
        /// </summary>
		Remote = 3,

        /// <summary>
        /// A Slave does not have a Master or Backup
        /// </summary>
		Slave = 4,

        /// <summary>
        /// A Slave But Acts as a Backup to other Slaves
        /// </summary>
        SlaveAndBackup = 5,

        /// <summary>
        /// Dormant is a device that is a slave and a backup, but has no output port or grand masters.
        /// </summary>
		Dormant = 6,

        /// <summary>
        /// Processor is a VisionRT Processor, it will be done over CITP not TitaNET
        /// </summary>
        Processor = 7
	}
	
	#endregion
}
