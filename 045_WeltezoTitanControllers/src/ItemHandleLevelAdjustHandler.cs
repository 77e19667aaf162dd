/*
 * Callback that takes a Handle and a LevelAdjust and returns a float.
 */
using Weltezo.Menus.Maths;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers
{
    public delegate float ItemHandleLevelAdjustHandler(Handle handle, LevelAdjust value);
}
