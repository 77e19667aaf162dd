/*
 * Callback that passes a propertyId string and an AcwUserNumber.
 */
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    public delegate void StringUserNumberHandler(string propertyId, AcwUserNumber userNumber);
}
