/*
 * Callback that passes a Handle, a string value and a bool flag.
 */
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    public delegate void ItemHandleStringBooleanHandler(Handle handle, string value, bool flag);
}
