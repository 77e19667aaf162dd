/*
 * Callback that takes an index and a float value and returns an EventPropergation.
 */
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    public delegate EventPropergation PropergationWheelValue(int index, float value);
}
