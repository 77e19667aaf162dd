/*
 * Callback that passes a float value and a float acceleration.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void FastLevelHandler(float value, float acceleration);
}
