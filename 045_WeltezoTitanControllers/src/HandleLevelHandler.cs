/*
 * Callback that passes a Handle with its new and old float values.
 */
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    public delegate void HandleLevelHandler(Handle handle, float value, float oldValue);
}
