/*
 * Callback that passes a Titan id with its AcwUserNumber.
 */
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    public delegate void IdUserNumberHandler(int titanId, AcwUserNumber userNumber);
}
