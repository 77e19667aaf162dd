/*
 * Compares handles by location only. Equality needs matching Page, Index and Group, while ordering
 * puts null first, then compares Group with string.Compare, then Page, then Index; the static
 * Compare also backs Handle.CompareTo.
 */
using System;
using System.Collections.Generic;

namespace Weltezo.Titan.Controllers.Handles
{
	public class HandleComparer : IEqualityComparer<Handle>, IComparer<Handle>
	{
		#region IEqualityComparer<Handle> Members

		public bool Equals(Handle x, Handle y)
		{
            return HandlesAreEqual(x, y);
		}

	    public static bool HandlesAreEqual(Handle x, Handle y)
	    {
	        return x.Page == y.Page && x.Index == y.Index && x.Group == y.Group;
	    }

	    public int GetHashCode(Handle obj)
		{
			if (obj.Group != null)
				return (obj.Page << 8) & (obj.Index & obj.Group.GetHashCode());
			else
				return (obj.Page << 8) & (obj.Index);
		}

        public static int Compare(Handle x, Handle y)
        {
            if (x == null && y == null)
            {
                return 0;
            }
            else if (x == null)
            {
                return -1;
            }
            else if (y == null)
            {
                return 1;
            }
            else
            {
                // Group decides first, using a culture-sensitive comparison; for example ("A", 1,
                // 5) sorts before ("A", 2, 0) because the pages differ, and index only breaks ties
                // within the same page.
                int result = string.Compare(x.Group, y.Group);

                if (result != 0)
                {
                    return result;
                }

                result = x.Page.CompareTo(y.Page);

                if (result != 0)
                {
                    return result;
                }
                else
                {
                    return x.Index.CompareTo(y.Index);
                }
            }
        }

        #endregion

        #region IComparer<Handle> Members

        int System.Collections.Generic.IComparer<Handle>.Compare(Handle x, Handle y)
        {
            return Compare(x, y);
        }

        #endregion
    }
}
