/*
 * Makes hash-based collections treat commands as equal when x.CanMerge(y) holds, hashing them with
 * GetMergeHashCode.
 */
using System.Collections.Generic;

namespace Weltezo.Data.SqlCommand
{
    internal class CommandMergeComparer : IEqualityComparer<Command>
    {
        public bool Equals(Command x, Command y)
        {
            return x.CanMerge(y);
        }

        public int GetHashCode(Command obj)
        {
            return obj.GetMergeHashCode();
        }
    }
}
