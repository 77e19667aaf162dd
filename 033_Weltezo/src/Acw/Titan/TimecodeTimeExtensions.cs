/*
 * Returns a time's TimeSpan, or null when the TimecodeTime itself is null.
 */
using System;

namespace Weltezo.Acw.Titan
{
	public static class TimecodeTimeExtensions
	{
		public static TimeSpan? GetTime(this TimecodeTime time)
		{
			if (time == null)
			{
				return null;
			}
			else
			{
				return time.Time;
			}
		}
	}
}
