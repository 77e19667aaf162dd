/*
 * Callback that passes an index, a value and an allocation, all as ints.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void IndexSelectExtendedHandler(int index, int value, int allocation);
}
