/*
 * Callback that passes a float value together with a bool flag.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void FloatBooleanHandler(float value, bool flag);
}
