/*
 * Swap options: OneForOne (0) and RetainLayout (1).
 */
namespace Weltezo.Titan.Controllers
{
    public enum SwapOption
    {
        OneForOne,
        RetainLayout
    }
}
