/*
 * Callback that passes a Handle and a string value.
 */
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    public delegate void ItemHandleStringHandler(Handle handle, string value);
}
