/*
 * Callback that passes two handles, first and second.
 */
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    public delegate void TwoItemHandlesHandler(Handle firstHandle, Handle secondHandle);
}
