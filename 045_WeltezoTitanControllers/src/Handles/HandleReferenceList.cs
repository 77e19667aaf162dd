/*
 * A plain List of HandleReference that can be built empty or from a sequence; it adds no behavior
 * of its own.
 */
using System.Collections.Generic;

namespace Weltezo.Titan.Controllers.Handles
{
    public class HandleReferenceList : List<HandleReference>
    {
        public HandleReferenceList()
            : base()
        {

        }
        public HandleReferenceList(IEnumerable<HandleReference> handles)
            : base(handles)
        {

        }
    }
}
