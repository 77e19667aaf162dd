/*
 * Callback that passes a group string and an item index.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void GroupItemSelectHandler(string group, int index);
}
