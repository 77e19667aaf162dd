/*
 * Callback that passes a Handle and an int value.
 */
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    public delegate void ItemHandleIntegerHandler(Handle handle, int value);
}
