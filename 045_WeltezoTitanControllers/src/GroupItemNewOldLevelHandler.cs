/*
 * Callback that passes a group, an index, the new value and the previous value.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void GroupItemNewOldLevelHandler(string group, int index, float value, float oldValue);
}
