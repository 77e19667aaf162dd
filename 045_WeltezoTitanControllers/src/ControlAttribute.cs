/*
 * Three control attributes valued 0 to 2: Value, Fade and Delay.
 */
namespace Weltezo.Titan.Controllers
{
    public enum ControlAttribute
    {
        Value,
        Fade,
        Delay
    }
}
