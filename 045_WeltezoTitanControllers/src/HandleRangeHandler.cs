/*
 * Callback that passes a sequence of handles and nothing else.
 */
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    public delegate void HandleRangeHandler(IEnumerable<Handle> handles);
}
