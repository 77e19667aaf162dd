/*
 * False = 0 and True = 1, then Dummy, Global and Unknown run up to 4.
 */
namespace Weltezo.Acw.Titan
{
	public enum FixtureExists
	{
		False, True, Dummy, Global,
		Unknown
	}
}
