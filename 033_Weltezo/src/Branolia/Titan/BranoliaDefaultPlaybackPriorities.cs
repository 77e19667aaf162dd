/*
 * Named playback priority levels from 0 to 125, mostly in steps of 25; HighlightPriority is 101,
 * one above ProgrammerPriority.
 */
namespace Weltezo.Branolia.Titan
{
	#region BranoliaDefaultPlaybackPriorities
	
	/// <summary>
	/// Extensible Enumeration
	/// </summary>
	public enum BranoliaDefaultPlaybackPriorities
	{
		NoPriority              = 0,
		LowPriority             = 25,
		MediumPriority          = 50,
		HighPriority            = 75,
		ProgrammerPriority      = 100,
        HighlightPriority       = 101,
		MaximumPriority         = 125,
	}
	
	#endregion
}
