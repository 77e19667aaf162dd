/*
 * Callback that takes an int index and returns an EventPropergation.
 */
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    public delegate EventPropergation PropergationWheelStep(int index);
}
