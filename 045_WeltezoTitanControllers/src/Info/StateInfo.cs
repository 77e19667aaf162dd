using Weltezo.General.Utilities;
using System;
using System.Threading;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Base class for information bags
    /// </summary>
    public abstract class StateInfo 
    {
        private ManageableTracker stale = new ManageableTracker();

        /// <summary>
        /// Gets or sets the State System controls - these are referenced so they aren't destroyed
        /// </summary>
        protected object StateAccess { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="P:Weltezo.Titan.Controllers.Info.StateInfo.StateAccess" />
        /// has been shared
        /// </summary>
        protected bool StateShared { get; set; }

        /// <summary>
        /// Gets the stale indicator tracker
        /// </summary>
        public ManageableTracker StaleIndicator
        {
            get { return stale; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this information bag is stale (out of date)
        /// </summary>
        public bool Stale
        {
            get 
            { 
                return stale.Value; 
            }

            set 
            { 
                // The tally changes only when the value actually changes: +1 when going stale, -1
                // when going fresh. Repeating the same value adds nothing.
                if (stale.Value != value) 
                {
                    stale.Tally(value ? 1 : -1);
                }
            }
        }

        /// <summary>
        /// The intialised event is triggered after the information retrieval system first updates the information
        /// this is to provide 'precache' information that is stale - this is important for bump buttons
        /// flashing initially due to a system with keylocks.
        /// </summary>
        private AutoResetEvent intialisedEvent = new AutoResetEvent(false);

        /// <summary>
        /// Re-intialises the state variables
        /// </summary>
        public void ReInitialise()
        {
            // ReInitialise always marks the item stale; ReInitialiseSoft leaves Stale as it is.
            Stale = true;

            if (StateShared) 
            {
                StateAccess = null;
                ReInitialiseStateAccess();
            }
        }

        /// <summary>
        /// Softly re-intialises the state variables
        /// </summary>
        public void ReInitialiseSoft()
        {
            if (StateShared)
            {
                StateAccess = null;
                ReInitialiseStateAccess();
            }
        }

        /// <summary>
        /// Waits for the intialisation to be signalled (after the first fetch of information occurs from State)
        /// </summary>
        /// <param name="timeout">The timeout to use</param>
        public void WaitForInitialisation(int timeout)
        {
            // The result of WaitOne is discarded, so callers cannot tell a timeout from a signal.
            intialisedEvent.WaitOne(timeout);
        }

        /// <summary>
        /// Waits for the intialisation to be signalled (after the first fetch of information occurs from State)
        /// </summary>
        /// <param name="timeout">The timeout to use</param>
        public void WaitForInitialisation(TimeSpan timeout)
        {
            intialisedEvent.WaitOne(timeout);
        }

        /// <summary>
        /// Waits for the intialisation to be signalled (after the first fetch of information occurs from State)
        /// </summary>
        public void WaitForInitialisation()
        {
            // The event auto-resets. One waiter is released per signal, and the next waiter blocks
            // until SignalInitialised is called again. This overload waits without a timeout.
            intialisedEvent.WaitOne();
        }

        /// <summary>
        /// Signals the intialised event
        /// </summary>
        public void SignalInitialised()
        {
            // This releases one waiter. If no one is waiting, the event stays signalled until the
            // next wait consumes it.
            intialisedEvent.Set();
        }

        /// <summary>
        /// Re initialises the state access variables (used to preserve accesses
        /// to particular state variables - important to ensure theread safety)
        /// </summary>
        protected abstract void ReInitialiseStateAccess();
    }
}
