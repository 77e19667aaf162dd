namespace Weltezo.Branolia.Titan
{
    #region BranoliaCueShapeTracking

	/// <summary>
	/// Cue Shape Tracking Types
	/// </summary>
	public enum BranoliaCueShapeTracking
	{
		/// <summary>
		/// HardValue is 0 and the default, and numbering follows declaration order.
		/// </summary>
		HardValue,
		Tracked,
		Blocked
	}
	
	#endregion
}
