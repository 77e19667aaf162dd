/*
 * Callback that passes two ints, an index and a value.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void IndexSelectHandler(int index, int value);
}
