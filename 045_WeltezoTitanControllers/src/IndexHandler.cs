/*
 * Callback that passes a single int index.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void IndexHandler(int index);
}
