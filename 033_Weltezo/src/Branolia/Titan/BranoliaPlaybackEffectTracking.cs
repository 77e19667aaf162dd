/*
 * Effect tracking setting: Off (0), On (1), or FollowPlaybackTracking (-1).
 */
namespace Weltezo.Branolia.Titan
{
	#region BranoliaPlaybackEffectTracking
	
	/// <summary>
	/// Extensible Enumeration
	/// </summary>
	public enum BranoliaPlaybackEffectTracking
	{
		FollowPlaybackTracking	= -1,
		Off						= 0,
		On						= 1
	}
	#endregion
}
