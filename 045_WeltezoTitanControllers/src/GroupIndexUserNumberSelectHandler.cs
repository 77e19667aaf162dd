/*
 * Callback that passes a group string, an int index and an AcwUserNumber.
 */
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    public delegate void GroupIndexUserNumberSelectHandler(string group, int index, AcwUserNumber id);
}
