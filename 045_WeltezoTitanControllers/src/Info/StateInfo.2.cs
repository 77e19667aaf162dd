using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.Handles;
using System;
using System.Diagnostics;
using System.Threading;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Base class of all state information.
    /// </summary>
    public abstract class StateInfo : IStateInfo
    {
        /// <summary>
        /// Stale state.
        /// </summary>
        private bool stale = true;

        /// <summary>
        /// Flag to determine if initialised already.
        /// </summary>
        private bool initialised;

        /// <summary>
        /// Semaphore signal for completion of initialisation of info.
        /// </summary>
        private ManualResetEvent initialisedSignal = new ManualResetEvent( false );

        /// <summary>
        /// Event neatly declared in main class.
        /// </summary>
        public event EventHandler Updated;

        /// <summary>
        /// Raises the Updated event.
        /// </summary>
        public void OnUpdated()
        { OnUpdated( EventArgs.Empty ); }

        /// <summary>
        /// Raises the Updated event.
        /// </summary>
        /// <param name="args"></param>
        private void OnUpdated( EventArgs args )
        { 
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot leave a null delegate to invoke.
            EventHandler temp = Updated;

            if( temp != null ) temp( this, args );
        }

        /// <summary>
        /// Gets or sets the stale state.
        /// </summary>
        public bool Stale { get => stale; set => stale = value; }

        /// <summary>
        /// Signal that the initialisation of this info is complete.
        /// </summary>
        public void SignalInitialised()
        {
            // A manual reset event stays set, so every current and later waiter is released.
            initialisedSignal.Set();
        }

        /// <summary>
        /// Wait for this state info to be initialised.
        /// </summary>
        public void WaitForInitialisation()
        {
            // After one successful wait, later calls return at once. After a timeout the flag
            // stays false, so the next call waits again.
            if( !initialised )
            {
                // Wait for a total of 1 second
                initialised = initialisedSignal.WaitOne( 1000 );

                if( !initialised )
                {
                    // A timeout is logged as a warning rather than thrown, so callers may go on
                    // with uninitialised data.
                    ExceptionManager.LogException(new Exception( "Abandoned waiting for initialisation of state info object"), TraceEventType.Warning);
                }
            }
        }

        /// <summary>
        /// Gets the icon.
        /// Set to zero as standard.
        /// </summary>
        public virtual int Icon { get { return 0; } }

        /// <summary>
        /// OnFaderUpdated event.
        /// </summary>
        public event EventHandler<EventArgs<AcwClientId>> FaderUpdated;

        /// <summary>
        /// Raises the OnFaderUpdated event.
        /// </summary>
        public void OnFaderUpdated( AcwClientId clientIdOfOrigin )
        {
            if( FaderUpdated != null ) FaderUpdated( this, new EventArgs<AcwClientId>( clientIdOfOrigin ) );
        }
    }
}
