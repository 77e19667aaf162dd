/*
 * Same shape as the level change callback, plus an initialise flag.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void LevelChangedInitialiseHandler(float? oldValue, float newValue, bool initialise);
}
