/*
 * Shape sources with explicit values; All is 0, so it is the default.
 */
namespace Weltezo.Acw.Titan
{ 
	public enum AcwShapeSource
	{
		All        = 0,
		Editor     = 1,
		Playbacks  = 2
	}
}
