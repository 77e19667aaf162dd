using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Titan.Controllers.Handles
{
	/// <summary>
	/// Compare handles based on their group and index
	/// </summary>
	public class HandleGroupIndexComparer : IEqualityComparer<Handle>
	{
		public bool Equals(Handle x, Handle y)
		{
			return HandlesAreEqual(x, y);
		}

		/// <summary>
		/// Compare handles based on their group and index
		/// </summary>
		public static bool HandlesAreEqual(Handle x, Handle y)
		{
			return (x.Index == y.Index) && (x.Group == y.Group);
		}

		/// <summary>
		/// Generate a hash code based on group and index number
		/// </summary>
		public int GetHashCode(Handle obj)
		{
			// Equal handles share group and index, so they always hash alike; ANDing only loses
			// spread, not correctness.
			return (obj.Group != null ? (obj.Index & obj.Group.GetHashCode()) : obj.Index);
		}
	}

	/// <summary>
	/// Compare handles based on their page, group and index - will check
	/// each category in sequence exiting with the first one failed
	/// </summary>
	public class HandleComparer : IEqualityComparer<Handle>, IComparer<Handle>
	{
		public bool Equals(Handle x, Handle y)
		{
			return HandlesAreEqual(x, y);
		}

		/// <summary>
		/// Compare handles based on their page, group and index
		/// </summary>
		public static bool HandlesAreEqual(Handle x, Handle y)
		{
			// Null arguments are not handled and throw.
			return (x.Page == y.Page) && (x.Index == y.Index) && (x.Group == y.Group);
		}

		/// <summary>
		/// Generate a hash code based page and index number
		/// </summary>
		public int GetHashCode(Handle obj)
		{
			// Bitwise AND keeps hashes consistent with equality but many handles collide, e.g.
			// page 1 with index below 256 always gives 0.
			return (obj.Group != null ? ((obj.Page<<8) & obj.Index & obj.Group.GetHashCode()) : ((obj.Page<<8) & obj.Index));
		}

		/// <summary>
		/// Compare handles using their Group, Page Number and Index Number
		/// </summary>
		public static int Compare(Handle x, Handle y)
		{
			// Nulls sort before any handle.
			if (x == null && y == null)
			{
				return 0;
			}

			if (x == null)
			{
				return -1;
			}

			if (y == null)
			{
				return 1;
			}

			// Ordering is group, then page, then index.
			int c = string.Compare(x.Group, y.Group);

			if (c != 0)
			{
				return c;
			}

			int p, i;

			p = x.Page.CompareTo(y.Page);
			if (p != 0)
			{
				return p;
			}

			i = x.Index.CompareTo(y.Index);
			return i;
		}

		int System.Collections.Generic.IComparer<Handle>.Compare(Handle x, Handle y)
		{
			return Compare(x, y);
		}
	}

	public class HandleObjectComparer : IEqualityComparer<Handle>, IComparer<Handle>
	{
		public bool Equals(Handle x, Handle y)
		{
			return Object.Equals(x, y);
		}

		public int GetHashCode(Handle obj)
		{
			return obj.ObjectHashCode;
		}

		/// <summary>
		/// Orders by descending object hash.
		/// </summary>
		public int Compare(Handle x, Handle y)
		{
			return y.ObjectHashCode.CompareTo(x.ObjectHashCode);
		}
	}

	/// <summary>
	/// Compare handles based on their group, page and index, then on their
	/// path, user number and legend - will check each category in sequence
	/// exiting with the first one failed
	/// </summary>
	public class HandleLocationAndContentComparer : IComparer<Handle>
	{
		/// <summary>
		/// Location decides first; path, user number and legend only break ties between handles at
		/// the same spot.
		/// </summary>
		public static int Compare(Handle x, Handle y)
		{
			int c = HandleComparer.Compare(x, y);

			if (c != 0)
			{
				return c;
			}

			// These fields must be non-null on x once both handles share a location.
			c = x.HandlePath.CompareTo(y.HandlePath);
			if (c != 0)
			{
				return c;
			}
			c = x.UserNumber.CompareTo(y.UserNumber);

			if (c != 0)
			{
				return c;
			}

			c = x.Legend.CompareTo(y.Legend);
			return c;
		}

		int System.Collections.Generic.IComparer<Handle>.Compare(Handle x, Handle y)
		{
			return Compare(x, y);
		}
	}
}
