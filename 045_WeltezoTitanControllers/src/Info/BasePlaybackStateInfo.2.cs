using System;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Provides the event handlers for Update and Child Update
    /// </summary>
    public abstract class BasePlaybackStateInfo : StateInfo, IPlaybackStateInfo
    {
        /// <summary>
        /// Indicates that this item has changed. This used for the recursive updating
        /// of state info classes e.g a cue update would invoke the master frame event
        /// handler. Which would invoke GMaster event handler, which would invoke the
        /// client event handler.
        /// </summary>
        public event EventHandler ChildUpdated;

        /// <summary>
        /// Call the event handler for ChildUpdated event
        /// Also calls the event handler for Updated.
        /// This catches all updates and fires them up the chain of command
        /// </summary>
        /// <param name="sender">Typically this</param>
        /// <param name="e">Empty Event Args</param>
        public void OnChildUpdated(object sender, EventArgs e)
        {
            // Child events are forwarded with the original sender, so listeners see which child
            // changed.
            if (ChildUpdated != null)
                ChildUpdated(sender, e);

            // Every child change also raises the general update, passing it further up the chain.
            OnUpdated();
        }

        /// <summary>
        /// Indicated that this item has changed
        /// </summary>
        public event EventHandler SelfUpdated;

        /// <summary>
        /// Call the event handler for SelfUpdated event
        /// Also calls the event handler for Updated.
        /// This catches all updates and fires them up the chain of command
        /// </summary>
        public void OnSelfUpdated()
        {
            // Raised before the general update, so self listeners run first.
            if (SelfUpdated != null)
                SelfUpdated(this, EventArgs.Empty);

            OnUpdated();
        }
    }
}
