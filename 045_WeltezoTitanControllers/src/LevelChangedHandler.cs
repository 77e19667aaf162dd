/*
 * Callback that passes a nullable old value, which may be null, and the new value.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void LevelChangedHandler(float? oldValue, float newValue);
}
