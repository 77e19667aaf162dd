namespace Weltezo.Acw.Titan
{
  /// <summary>
  /// Possible modes for restoring. Clear Before Restore: The programmers are cleared
  /// then the system is restored to the restore point. Overwrite: The restore point
  /// is restored over what is already in the programmers.
  /// </summary>
  public enum RestoreMode
  {
    /// <summary>
    /// ClearBeforeRestore is 0 and so is the default. Reordering the members changes which mode the
    /// default gives.
    /// </summary>
    ClearBeforeRestore, OverwriteProgrammer
  }
}
