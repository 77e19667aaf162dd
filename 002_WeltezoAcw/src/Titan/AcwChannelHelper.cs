/*
 * Keeps one WCF client connected, building a new one from the supplied factory whenever the
 * current client is missing, faulted or closed. BeginConnect tries at once; while attempts fail,
 * it retries on a one-shot timer every PollInterval ms and raises Connected when an attempt
 * succeeds. Reading Connection also reconnects a faulted client. Replacement and teardown happen
 * under syncLock, and Disconnect closes or aborts the client according to its state before
 * dropping it.
 */
using System;
using System.ServiceModel;
using System.Threading;

namespace Weltezo.Acw.Titan
{
    public class AcwChannelHelper<TAcwClient> : IDisposable where TAcwClient : class, ICommunicationObject, IAcwClientBase
    {
        private Func<TAcwClient> createNewClient;
        private Timer pollTimer;
        private TAcwClient acwClient;
        private object syncLock = new object();

        public event EventHandler Connected;

        /// <summary>
        /// The delay in ms between failed attempts. It is read at each reschedule, so a change
        /// applies to the next retry.
        /// </summary>
        private int pollInterval = 5000;

        public AcwChannelHelper( Func<TAcwClient> constructor )
        {
            createNewClient = constructor;
        }

        public int PollInterval
        {
            get { return pollInterval; }
            set { pollInterval = value; }
        }

        public TAcwClient Connection
        {
            get
            {
                lock ( syncLock )
                {
                    if ( acwClient != null )
                    {
                        // A faulted client is replaced on read. If that attempt fails, Disconnect
                        // has cleared it and the getter returns null.
                        if ( acwClient.State == CommunicationState.Faulted )
                        {
                            TryConnect();
                        }
                    }
                    return acwClient;
                }
            }
            private set
            {
                if ( acwClient != value )
                {
                    acwClient = value;
                }
            }
        }
        public void BeginConnect()
        {
            // The first attempt runs on the calling thread; retries run on the timer's thread.
            PollConnect( null );
        }

        public void StopConnect()
        {
            if ( pollTimer != null )
            {
                // Only pauses the timer; it stays allocated for the next PollConnect.
                pollTimer.Change( Timeout.Infinite, Timeout.Infinite );
            }
        }

        private void PollConnect( object state )
        {
            if ( TryConnect() )
            {
                if ( Connected != null )
                {
                    Connected( this, EventArgs.Empty );
                }
            }
            else
            {
                // A failed TryConnect has already stopped the timer through Disconnect. It is
                // rescheduled here, after that, as a one-shot that calls PollConnect again.
                if ( pollTimer == null )
                {
                    pollTimer = new Timer( PollConnect );
                }

                pollTimer.Change( PollInterval, Timeout.Infinite );
            }
        }

        public bool TryConnect()
        {
            lock ( syncLock )
            {
                if ( acwClient != null )
                {
                    // A client already open or opening counts as connected and is left alone.
                    if ( acwClient.State == CommunicationState.Opened || acwClient.State == CommunicationState.Opening )
                    {
                        return true;
                    }
                }

                // A communication object opens only from the Created state. So a closing, closed
                // or faulted client is discarded and replaced from the factory.
                if ( ( acwClient == null ) || ( acwClient.State != CommunicationState.Created ) )
                {
                    Disconnect();

                    Connection = createNewClient();
                }
                try
                {
                    // Open blocks until the channel opens or fails; communication errors and
                    // timeouts are treated as retryable failures, others propagate to the caller.
                    acwClient.ComunicationChannel.Open();
                }
                catch ( CommunicationException )
                {
                    Disconnect();
                    return false;
                }
                catch ( TimeoutException )
                {
                    Disconnect();
                    return false;
                }
                // Success is judged by the client's own state after Open. Any state other than
                // Opened or Opening is torn down and reported as a failure.
                if ( acwClient.State == CommunicationState.Opened || acwClient.State == CommunicationState.Opening )
                {
                    return true;
                }

                Disconnect();
                return false;
            }
        }

        public void Disconnect()
        {
            StopConnect();

            // Monitor locks are re-entrant, so calls from TryConnect, which already holds
            // syncLock, do not block.
            lock ( syncLock )
            {
                if ( acwClient != null )
                {
                    try
                    {
                        // Open or opening clients close gracefully and a faulted one is aborted;
                        // Created, Closing and Closed need nothing.
                        switch ( acwClient.State )
                        {
                            case CommunicationState.Opening:
                            case CommunicationState.Opened:
                                {
                                    acwClient.Close();
                                    break;
                                }
                            case CommunicationState.Created:
                            case CommunicationState.Closing:
                            case CommunicationState.Closed:
                                {
                                    break;
                                }
                            case CommunicationState.Faulted:
                                {
                                    acwClient.Abort();
                                    break;
                                }
                        }
                    }
                    catch ( CommunicationException )
                    {
                        // If Close fails with a communication error, Abort still releases the
                        // client.
                        acwClient.Abort();
                    }

                    acwClient = null;
                }
            }
        }

        public void Dispose()
        {
            // Only disconnects; BeginConnect or TryConnect can build a new client afterwards.
            Disconnect();
        }
    }
}
