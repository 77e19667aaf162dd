/*
 * Callback that passes a group, an index, a LevelAdjust, an accuracy and an initialise flag.
 */
using Weltezo.Menus.Maths;

namespace Weltezo.Titan.Controllers
{
    public delegate void GroupItemLevelAdjustInitialiseHandler(string group, int index, LevelAdjust value, float accuracy, bool initialise);
}
