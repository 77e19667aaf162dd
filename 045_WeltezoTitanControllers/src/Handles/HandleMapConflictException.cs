/*
 * An ArgumentException raised when a handle map entry clashes; its message names what clashed and
 * the id.
 */
using System;

namespace Weltezo.Titan.Controllers.Handles
{
    public class HandleMapConflictException<TId> : ArgumentException
    {
        public HandleMapConflictException(string conflictObject, TId id)
            : base(String.Format("Couldn't update handle map; {0} already in map with id {1}", conflictObject, id))
        {
        }
    }
}
