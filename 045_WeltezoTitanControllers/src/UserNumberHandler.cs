/*
 * Callback that passes a single AcwUserNumber.
 */
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    public delegate void UserNumberHandler(AcwUserNumber userNumber);
}
