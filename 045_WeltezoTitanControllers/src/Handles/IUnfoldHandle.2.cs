/*
 * An internal contract for a handle that stores another handle as its settable source.
 */
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Handles
{
    internal interface IUnfoldHandle
    {
        Handle SourceHandle { get; set; }
    }
}
