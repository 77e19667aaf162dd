/*
 * Callback that passes a Handle, a float value and a bool flag.
 */
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    public delegate void ItemHandleFloatBooleanHandler(Handle handle, float value, bool flag);
}
