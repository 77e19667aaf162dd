/*
 * Compares handles as objects: equality through Object.Equals, hashing through ObjectHashCode, and
 * ordering by ObjectHashCode descending, since y is compared against x.
 */
using System;
using System.Collections.Generic;

namespace Weltezo.Titan.Controllers.Handles
{
	public class HandleObjectComparer : IEqualityComparer<Handle>, IComparer<Handle>
	{
		#region IEqualityComparer<Handle> Members

		public bool Equals(Handle x, Handle y)
		{
			return Object.Equals(x, y);
		}

		public int GetHashCode(Handle obj)
		{

			return obj.ObjectHashCode;
		}

		#endregion

		#region IComparer<Handle> Members

		public int Compare(Handle x, Handle y)
		{
			return y.ObjectHashCode.CompareTo(x.ObjectHashCode);
		}

		#endregion
	}
}
