/*
 * Callback that receives one DmxAssignment, named dmxAddress in its signature.
 */
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    public delegate void DmxAssignmentHandler(DmxAssignment dmxAddress);
}
