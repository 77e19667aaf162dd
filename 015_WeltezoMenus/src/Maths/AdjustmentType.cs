namespace Weltezo.Menus.Maths
{
    /// <summary>
	/// Types of adjustment to conduct.
	/// </summary>
	public enum AdjustmentType { None, Absolute, LevelMatch, Delta, MatchFirst, Reset, IncTo, And }
}
