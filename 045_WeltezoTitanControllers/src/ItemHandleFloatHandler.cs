/*
 * Callback that passes a Handle and a float value.
 */
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    public delegate void ItemHandleFloatHandler(Handle handle, float value);
}
