/*
 * Parameterless callback that returns a SectionClientData.
 */
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    public delegate SectionClientData SaveShowSectionHandler();
}
