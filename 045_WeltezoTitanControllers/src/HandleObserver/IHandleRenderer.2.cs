/*
 * Disposable renderer contract tied to one Handle, exposed through BoundHandle, with separate
 * refresh calls for state info and for fader level, the latter taking a localUpdate flag.
 */
using System;
using System.Diagnostics.Contracts;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Hardware;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Playbacks.Playables;

namespace Weltezo.Titan.Controllers.HandleObserver
{
    public interface IHandleRenderer : IDisposable
    {
        Handle BoundHandle { get; }
        void UpdateStateInfo();
        void UpdateFaderLevel(bool localUpdate);
    }
}
