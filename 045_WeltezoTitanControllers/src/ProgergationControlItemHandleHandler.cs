/*
 * Callback that takes a Handle and returns an EventPropergation value.
 */
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    public delegate EventPropergation ProgergationControlItemHandleHandler(Handle handle);
}
