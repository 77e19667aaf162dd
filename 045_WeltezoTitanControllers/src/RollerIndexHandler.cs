/*
 * Callback that passes a roller index and an item index.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void RollerIndexHandler(int rollerIndex, int index);
}
