using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Collections.Generic;

namespace Weltezo.Titan.Controllers.HandleObserver
{
    /// <summary>
    /// Extends IDisposable, so a renderer can sit in a using block and should be disposed once it
    /// is no longer used. The optional faderModeFilter parameter of UpdateFaderLevels is a nullable
    /// enum defaulting to null, so callers may omit it.
    /// </summary>
    public interface IHandleRenderer : IDisposable
    {
        /// <summary>
        /// Gets the owner handle of this control.
        /// </summary>
        Handle BoundHandle { get; }

        /// <summary>
        /// position of this handle in the controlling collection.
        /// </summary>
        Acw.Titan.Handles.AcwHandleLocation BoundLocation { get; }

        /// <summary>
        /// Gets the list of handles contained in the control, including the owner.
        /// </summary>
        IEnumerable<Handle> AllHandles { get; }

        /// <summary>
        /// Queries state information from the associated data handle for the current state.
        /// </summary>
        void UpdateStateInfo();
        
        /// <summary>
        /// Refreshes the display of fader bars/speeds/xfade speeds based on Titan NET output streams.
        /// </summary>
        /// <param name="clientIdOfOrigin">The client that originated the change.</param>
        /// <param name="faderModeFilter">Limits the current level type to only opeerate on a specific fader mode such as QXY.</param>
        void UpdateFaderLevels(AcwClientId clientIdOfOrigin, bool forceChange, HandleFaderMode? faderModeFilter = null);
    }
}
