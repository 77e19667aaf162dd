/*
 * Callback that passes an int index and a float value.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void IndexLevelHandler(int index, float value);
}
