/*
 * Callback that passes a group, an index, a LevelAdjust and a float accuracy.
 */
using Weltezo.Menus.Maths;

namespace Weltezo.Titan.Controllers
{
    public delegate void GroupItemLevelAdjustHandler(string group, int index, LevelAdjust value, float accuracy);
}
