/*
 * Callback that passes a float value and a string propertyId.
 */
namespace Weltezo.Titan.Controllers
{
    public delegate void FloatValueCheckHandler(float value, string propertyId);
}
