namespace Weltezo.Titan.Controllers.Info
{
    using Weltezo.General.ExceptionHandling;
    using Weltezo.Titan.Controllers.Handles;
    using System;
    using System.Diagnostics;
    using System.Threading;

    /// <summary>
    /// Generic interface for updatable state information
    /// </summary>
    /// <remarks>
    /// When information is used on the UI it is often not possible to call for it synchronously using the Alchemy API.
    /// This creates delays and makes Titan slow in updating and difficult to navigate.
    /// To address these problems objects that store state information should inherit from StateInfo and provide methods that update this information.
    /// 
    /// This interface provides an updated event which can be handled for asynchronous object updates.
    /// </remarks>
    public abstract class StateInfo: IStateInfo
    {
        #region Variables

        private EventHandler updated;

        /// <summary>
        /// Updated event.
        /// </summary>
        /// <remarks>
        /// Fired when information is available. If this object is currently in use the UI should be updated so the state is correct.
        /// </remarks>
        public event EventHandler Updated
        {
            // The lock-free compare-exchange loop retries until no other thread has changed the
            // handler between the read and the swap.
            add
            {
                EventHandler handler = updated;
                EventHandler compare;
                do
                {
                    compare = handler;
                    EventHandler newValue = (EventHandler)Delegate.Combine(compare, value);
                    handler = Interlocked.CompareExchange(ref updated, newValue, compare);
                }
                while (handler != compare);
            }
            remove
            {
                EventHandler handler = updated;
                EventHandler compare;
                do
                {
                    compare = handler;
                    EventHandler newValue = (EventHandler)Delegate.Remove(compare, value);
                    handler = Interlocked.CompareExchange(ref updated, newValue, compare);
                }
                while (handler != compare);
            }
        }

        public void OnUpdated()
        {
            OnUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// The null check and the invocation read the field separately, so a concurrent remove can
        /// leave it null between the two.
        /// </summary>
        private void OnUpdated(EventArgs args)
        {
            if (updated != null)
            {
                updated(this, args);
            }
        }

        /// <summary>
        /// Starts as true, so new items count as needing data until an update clears the flag.
        /// </summary>
        private bool stale = true;
        /// <summary>
        /// Stale flag.
        /// </summary>
        public bool Stale
        {
            get { return stale; }
            set { stale = value; }
        }

        #endregion

        #region Initialisation syncronisation

        /// <summary>
        /// Manual reset, so once the event is set every current and later waiter passes straight
        /// through.
        /// </summary>
        private ManualResetEvent initialisedSignal = new ManualResetEvent(false);
        private bool initialised = false;
        public void SignalInitialised()
        {
            initialisedSignal.Set();
        }

        /// <summary>
        /// Waits at most 2000 ms. On a timeout the caller carries on with data that may not be
        /// initialised, and the next call waits again.
        /// </summary>
        public void WaitForInitialisation()
        {
            if (!initialised)
            {
                initialised = initialisedSignal.WaitOne(2000);
                if (!initialised)
                {
                    ExceptionManager.LogException(new Exception("Abandoned waiting for initialisation of state info object"), TraceEventType.Warning);
                }
            }
        }
        #endregion

        /// <summary>
        /// Object indicating the type of information about to be requested from this object.
        /// Objects concrete classes may implement this as an enumeration.
        /// </summary>
        public virtual int Icon { get { return 0; } }


        #region Fader Updated Event

        public event EventHandler<EventArgs<bool>> FaderUpdated;

        public void OnFaderUpdated(bool localUpdate)
        {
            if (FaderUpdated != null)
            {
                FaderUpdated(this, new EventArgs<bool>(localUpdate));
            }
        }
        #endregion
    }
}
