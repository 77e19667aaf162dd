/*
 * Group layout shapes: Rectangle (0), Oval (1) and Triangle (2).
 */
namespace Weltezo.Titan.Controllers
{
    public enum GroupLayoutMode
    {
        Rectangle,
        Oval,
        Triangle
    }
}
