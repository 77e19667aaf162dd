/*
 * FollowPlaybackTracking is -1, so Off, On and None take 0, 1 and 2, and a default field holds
 * Off.
 */
namespace Weltezo.Acw.Titan
{ 
	public enum AcwPlaybackEffectTracking
	{
		FollowPlaybackTracking = -1,
		Off,
		On,
		None
	}
}
