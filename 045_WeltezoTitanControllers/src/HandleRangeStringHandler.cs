/*
 * Callback that passes a sequence of handles with one shared string value.
 */
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    public delegate void HandleRangeStringHandler(IEnumerable<Handle> handles, string value);
}
