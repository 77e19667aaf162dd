/*
 * Values start at 1, so a default-initialised field holds 0, which names no member.
 */
namespace Weltezo.Acw.Titan
{ 
	public enum AcwRecordPlaybackCueInsertOrder
	{
		Append = 1,
		After = 2,
		Before = 3
	}
}
