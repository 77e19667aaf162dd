/*
 * Callback that passes a group, an index, the new and old values, and an accuracy.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void GroupItemNewOldAccuracyLevelHandler(string group, int index, float value, float oldValue, float accuracy);
}
