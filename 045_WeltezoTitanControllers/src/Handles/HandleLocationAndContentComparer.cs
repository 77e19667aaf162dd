/*
 * Orders handles by location through HandleComparer, then breaks ties by HandlePath, user number
 * and legend, so handles in the same slot with different content get a fixed order.
 */
using System;
using System.Collections.Generic;

namespace Weltezo.Titan.Controllers.Handles
{
	public class HandleLocationAndContentComparer : IComparer<Handle>
	{
		#region IComparer<Handle> Members

		public static int Compare(Handle x, Handle y)
		{
			int result = HandleComparer.Compare(x, y);

			if (result != 0)
			{
				return result;
			}

			result = x.HandlePath.CompareTo(y.HandlePath);

			if (result != 0)
			{
				return result;
			}

			result = x.UserNumber.CompareTo(y.UserNumber);

			if (result != 0)
			{
				return result;
			}

			return x.Legend.CompareTo(y.Legend);
		}

		#endregion

		int System.Collections.Generic.IComparer<Handle>.Compare(Handle x, Handle y)
		{
			return Compare(x, y);
		}
	}
}
