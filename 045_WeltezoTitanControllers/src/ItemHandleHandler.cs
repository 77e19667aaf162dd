/*
 * Callback that passes only a Handle.
 */
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    public delegate void ItemHandleHandler(Handle handle);
}
