/*
 * A List of HandleReference, with an empty constructor and one that fills the list from an
 * existing sequence.
 */
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.Handles
{
    public class HandleReferenceList : List<HandleReference>
    {
        public HandleReferenceList() : base() { }
        public HandleReferenceList(IEnumerable<HandleReference> handles)
            : base(handles)
        {
        }
    }
}
