/*
 * Callback that passes the new AcwRecordMask followed by the old one.
 */
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    public delegate void NewAndOldGroupMaskHandler(AcwRecordMask group, AcwRecordMask oldGroup);
}
