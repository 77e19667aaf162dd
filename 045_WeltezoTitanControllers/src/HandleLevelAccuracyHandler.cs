/*
 * Callback that passes a Handle, a LevelAdjust and a float accuracy.
 */
using Weltezo.Menus.Maths;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    public delegate void HandleLevelAccuracyHandler(Handle handle, LevelAdjust value, float accuracy);
}
