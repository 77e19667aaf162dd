/*
 * Callback that receives a sequence of FixtureHandle items in one call.
 */
using System.Collections.Generic;
using Weltezo.Titan.Controllers.Handles.Custom;

namespace Weltezo.Titan.Controllers
{
    public delegate void FixtureHandleRangeHandler(IEnumerable<FixtureHandle> handles);
}
