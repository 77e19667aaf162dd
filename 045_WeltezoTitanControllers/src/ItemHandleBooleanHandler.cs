/*
 * Callback that passes a Handle and a bool value.
 */
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    public delegate void ItemHandleBooleanHandler(Handle handle, bool value);
}
