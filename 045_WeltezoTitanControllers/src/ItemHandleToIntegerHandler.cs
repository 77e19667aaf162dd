/*
 * Callback that maps a Handle to an int result.
 */
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    public delegate int ItemHandleToIntegerHandler(Handle handle);
}
