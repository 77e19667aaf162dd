/*
 * Callback that takes a Handle and a bool flag named inhibit.
 */
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    public delegate void AutoConnectHandler(Handle handle, bool inhibit);
}
