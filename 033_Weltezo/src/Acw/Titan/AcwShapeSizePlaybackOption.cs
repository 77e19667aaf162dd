/*
 * Four fader options numbered 0 to 3, with NoneFader as the default value.
 */
namespace Weltezo.Acw.Titan
{ 
	public enum AcwShapeSizePlaybackOption
	{
		NoneFader,
		AllFader,
		HTPFader,
		SmallestAvailable,
	}
}
