namespace Weltezo.Acw.Titan
{
  /// <summary>
  /// These relate to the entity types that use restore points.
  /// </summary>
  public enum ProgrammerType
  {
    /// <summary>
    /// The values are explicit because they are relied on as numbers. Keep each one unchanged and
    /// give new members new numbers.
    /// </summary>
    Programmer = 0,
    Flash = 1,
    Swop = 2,
    Highlight = 3,
    KeyFrameProgrammer = 4,
    Preset = 5,
    RestorePoint = 6,
    ABProgrammer = 7,
    BlindProgrammer = 8,
    FindFixture = 9
  }
}
