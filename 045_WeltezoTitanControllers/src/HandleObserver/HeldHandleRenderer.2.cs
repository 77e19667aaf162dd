/*
 * An abstract renderer that pairs a real handle with a held handle, both fixed at construction and
 * exposed through virtual read-only properties, while subclasses supply both UpdateStateInfo
 * overloads. It never reports a bound handle, and its fader-level update and disposal do nothing
 * unless a subclass overrides them.
 */
namespace Weltezo.Titan.Controllers.HandleObserver
{
    public abstract class HeldHandleRenderer : IHandleRenderer
    {
        public abstract void UpdateStateInfo();
        public abstract void UpdateStateInfo(Handles.Handle handle);

        private Handles.Handle realHandle;
        public virtual Handles.Handle RealHandle { get { return realHandle; } }
        private Handles.Handle heldHandle;
        public virtual Handles.Handle HeldHandle { get { return heldHandle; } }

        /// <summary>
        /// Both handles are stored as given, so either may be null if the caller passes null.
        /// </summary>
        public HeldHandleRenderer(Handles.Handle realHandle, Handles.Handle heldHandle)
            : base()
        {
            this.heldHandle = heldHandle;
            this.realHandle = realHandle;
        }
        
        // stop accidental default constructor call. Shouldn't ever be used...
        protected HeldHandleRenderer() : base() { }

        /// <summary>
        /// No handle is ever bound to this one
        /// </summary>
        public Handles.Handle BoundHandle { get { return null; } }

        #region not implemented / not needed
        public virtual void UpdateFaderLevel(bool localUpdate) { }
        public virtual void Dispose() { }
        #endregion

    }
}
