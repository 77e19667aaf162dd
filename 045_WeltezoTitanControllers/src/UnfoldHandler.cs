/*
 * Callback that passes a Handle item and a group string.
 */
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    public delegate void UnfoldHandler(Handle item, string group);
}
