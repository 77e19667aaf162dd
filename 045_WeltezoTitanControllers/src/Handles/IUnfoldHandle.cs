/*
 * Internal contract for a handle holding a settable reference to its source handle.
 */
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Titan.Controllers.Info;


namespace Weltezo.Titan.Controllers.Handles
{
    internal interface IUnfoldHandle
    {
        Handle SourceHandle { get; set; }
    }
}
