/*
 * Repatch layout modes valued 0 to 2.
 */
namespace Weltezo.Titan.Controllers
{
    public enum RepatchMode
    {
        RetainLayout,
        BunchUp,
        BunchUpOffset
    }
}
