/*
 * Enumerates five snap modes for a slider track, including Disabled.
 */
namespace Weltezo.General.WpfControlLibrary
{
	public enum SliderTrackSnapMode
	{
		Nudge,
		Snap,
		Grab,
		Disabled,
		Jump
	}
}
