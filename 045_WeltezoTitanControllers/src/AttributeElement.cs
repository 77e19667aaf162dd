/*
 * Four attribute elements, Level through Visualiser, valued 0 to 3.
 */
namespace Weltezo.Titan.Controllers
{
    public enum AttributeElement
    {
        Level,
        Fade,
        Delay,
        Visualiser
    }
}
