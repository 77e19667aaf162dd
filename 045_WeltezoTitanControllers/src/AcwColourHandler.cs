/*
 * Callback type that receives a single AcwColour value.
 */
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    public delegate void AcwColourHandler(AcwColour colour);
}
