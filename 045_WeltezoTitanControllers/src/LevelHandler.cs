/*
 * Callback that passes a single float value.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void LevelHandler(float value);
}
