/*
 * Names three projection directions: top, front and side.
 */
namespace Weltezo.Acw
{
    public enum ProjectionDirection
    {
        Top,
        Front,
        Side
    }
}
