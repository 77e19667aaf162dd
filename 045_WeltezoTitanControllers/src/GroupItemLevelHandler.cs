/*
 * Callback that passes a group string, an index and a float value.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void GroupItemLevelHandler(string group, int index, float value);
}
