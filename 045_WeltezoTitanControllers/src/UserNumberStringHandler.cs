/*
 * Callback that passes an AcwUserNumber and then a propertyId string.
 */
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    public delegate void UserNumberStringHandler(AcwUserNumber userNumber, string propertyId);
}
