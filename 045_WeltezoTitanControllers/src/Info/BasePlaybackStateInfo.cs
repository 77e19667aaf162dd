#region Using directives


using Weltezo.General.ExceptionHandling;
using System;
using Weltezo.Acw.Titan;

#endregion

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Base state object for playback objects; cue lists and chases.
    /// </summary>
    public abstract class BasePlaybackStateInfo : StateInfo, IPlaybackStateInfo
    {
        #region IPlaybackStateInfo Members

        /// <summary>
        /// Raised when a child updates.
        /// </summary>
        public event EventHandler ChildUpdated;

        /// <summary>
        /// Raises the <see cref="ChildUpdated"/> event.
        /// </summary>
        public void OnChildUpdated( object sender, EventArgs e )
        {
            // Handlers get the child as sender, so they can tell which child changed.
            if( ChildUpdated != null )
            {
                ChildUpdated( sender, e );
            }

            // Updated fires for both child and self changes. Listeners that need to tell them
            // apart subscribe to ChildUpdated or SelfUpdated.
            OnUpdated();
        }

        /// <summary>
        /// Raised when the node itself updates.
        /// </summary>
        public event EventHandler SelfUpdated;

        /// <summary>
        /// Raises the <see cref="SelfUpdated"/> event.
        /// </summary>
        public void OnSelfUpdated()
        {
            if( SelfUpdated != null )
            {
                SelfUpdated( this, EventArgs.Empty );
            }

            // SelfUpdated is raised before Updated, so its handlers run first.
            OnUpdated();
        }

        #endregion
    }
}
