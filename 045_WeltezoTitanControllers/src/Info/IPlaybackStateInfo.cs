using System;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Implemented by a specialised subtype which takes into account the specialities of playback state information
    /// </summary>
    public interface IPlaybackStateInfo : IStateInfo
    {
        /// <summary>
        /// This will be called when the underlying structures have been updated
        /// </summary>
        event EventHandler ChildUpdated;

        /// <summary>
        /// Raises ChildUpdated and is shaped so it can be hooked directly to a child's event.
        /// </summary>
        void OnChildUpdated(object sender, EventArgs e);

        /// <summary>
        /// This will be called when the underlying structures have been updated
        /// </summary>
        event EventHandler SelfUpdated;

        /// <summary>
        /// Raises SelfUpdated for this playback itself, separate from its children.
        /// </summary>
        void OnSelfUpdated();
    }
}
