using System;
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.HandleObserver
{
    /// <summary>
    /// Renderer that shows a held over handle and the real handle that is covered by it.
    /// </summary>
    public abstract class HeldHandleRenderer : IHandleRenderer, IDisposable
    {
        private Handle realHandle;
        private Handle heldHandle;

        #region IHandleRenderer implementation.

        public abstract void UpdateStateInfo();
        public abstract void UpdateStateInfo(Handle handle);

        public virtual Handle RealHandle
        {
            get
            {
                return realHandle;
            }
        }

        public virtual Handle HeldHandle
        {
            get
            {
                return heldHandle;
            }
        }

        public AcwHandleLocation BoundLocation { get; }

        public HeldHandleRenderer(Handle realHandle, Handle heldHandle, AcwHandleLocation location)
        {
            this.heldHandle = heldHandle;
            this.realHandle = realHandle;
            BoundLocation = location;
        }

        /// <summary>
        /// Leaves both handles null and BoundLocation at its default.
        /// </summary>
        protected HeldHandleRenderer()
        { }

        /// <summary>
        /// Either entry may be null. Attach and detach in HandleView ignore null handles.
        /// </summary>
        public IEnumerable<Handle> AllHandles
        {
            get
            {
                // Lets iterate the heldHandle first in case both handles are the same so we can paint over it
                yield return heldHandle;
                yield return realHandle;
            }
        }

        /// <summary>
        /// The handles of this renderer can be reached only through AllHandles, which is how
        /// HandleView detaches them.
        /// </summary>
        public Handle BoundHandle
        {
            get
            {
                // Bound handle is null for HeldHandleRenderers.
                return null;
            }
        }

        /// <summary>
        /// HandleView never calls this for held renderers. Subclasses may still override it.
        /// </summary>
        public virtual void UpdateFaderLevels(AcwClientId clientIdOfOrigin, bool forceChange, HandleFaderMode? faderModeFilter = null)
        { }

        public virtual void Dispose()
        { }
		#endregion
    }
}
