/*
 * Two choices, Repeat = 0 and Interpolate = 1, so Repeat is the default.
 */
namespace Weltezo.Acw.Titan
{ 
	public enum AlignMode
	{
		Repeat,
		Interpolate
	}
}
