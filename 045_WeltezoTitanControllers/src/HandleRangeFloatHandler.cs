/*
 * Callback that passes a sequence of handles with one shared float value.
 */
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    public delegate void HandleRangeFloatHandler(IEnumerable<Handle> handles, float value);
}
