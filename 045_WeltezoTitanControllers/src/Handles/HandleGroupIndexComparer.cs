/*
 * Treats handles as equal when Index and Group match and ignores Page, so the same slot on
 * different pages counts as equal.
 */
using System;
using System.Collections.Generic;

namespace Weltezo.Titan.Controllers.Handles
{
	public class HandleGroupIndexComparer : IEqualityComparer<Handle>
	{
		#region IEqualityComparer<Handle> Members

        public bool Equals(Handle x, Handle y)
		{
            return HandlesAreEqual(x, y);
		}

	    public static bool HandlesAreEqual(Handle x, Handle y)
	    {
	        return x.Index == y.Index && x.Group == y.Group;
	    }

	    public int GetHashCode(Handle obj)
		{
			if (obj.Group != null)
				return (obj.Index & obj.Group.GetHashCode());
			else
				return (obj.Index);
		}

		#endregion
	}
}
