/*
 * Callback that receives one AcwRecordMask, named group in the signature.
 */
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    public delegate void GroupMaskHandler(AcwRecordMask group);
}
