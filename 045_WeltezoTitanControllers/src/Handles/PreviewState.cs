/*
 * Three preview states, numbered 0 to 2 in declaration order.
 */
namespace Weltezo.Titan.Controllers.Handles
{
    public enum PreviewState
    {
        Selected,
        DeSelected,
        Inactive,
    }
}
