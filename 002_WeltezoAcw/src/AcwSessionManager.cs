/*
 * Keeps a hub connection alive by polling. A one-shot timer runs TimerElapsed, which stops if
 * disposed, otherwise calls ConnectClients when TestConnection succeeds while the clients are
 * neither opened nor opening. It then re-arms itself for PollFrequency. The hub client is a new
 * THubClientType given the description's binding and the base URL plus suffix, and probeHub
 * receives that client to test it. Errors go to UnhandledException, or are rethrown when nobody
 * listens.
 */
namespace Weltezo.Acw
{
    #pragma warning disable 67
    using System;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading;

    public class AcwSessionManager<THubContractType, THubClientType> : AcwSessionManagerBase where THubClientType : AcwSessionClientBase, THubContractType, new()
    {
        private AcwClientDescription hubDescription;
        private Func<THubContractType, bool> probeHub;
        private string endpointUrl;
        private Timer timer;
        public AcwSessionManager(string endpointUrl, AcwClientDescription<THubContractType, THubClientType> hubDescription, Func<THubContractType, bool> probeHub)
        {
            this.hubDescription = hubDescription;
            this.endpointUrl = endpointUrl;
            this.probeHub = probeHub;
			PollFrequency = TimeSpan.FromSeconds(15); // default to 15 seconds
            // Created with no due time, so nothing runs until Start arms it.
            timer = new Timer(TimerElapsed);
        }

        protected override void LogException(Exception e, TraceEventType traceEventType)
        {
            if (UnhandledException != null)
            {
                UnhandledException(this, new UnhandledExceptionEventArgs(e, false));
            }
            else
            {
                // With no subscriber the exception is rethrown; in TimerElapsed the finally block
                // still re-arms the timer before it propagates.
                throw e;
            }
        }

        public event UnhandledExceptionEventHandler UnhandledException;
        protected override AcwSessionClientBase CreateHubClient()
        {
            AcwSessionClientBase client = (AcwSessionClientBase)Activator.CreateInstance(typeof(THubClientType));
            client.ChannelBinding = hubDescription.Binding;
            // No separator is inserted, so the base URL and the suffix must together form the full
            // address.
            client.Endpoint = new EndpointAddress(EndpointUrl + hubDescription.EndpointSuffix);
            return client;
        }

        protected override bool ProbeHub()
        {
            // The cast through object lets the client be passed as the contract type, which
            // THubClientType is constrained to implement.
            return probeHub((THubContractType)(object)HubClient);
        }

        public override string EndpointUrl { get { return endpointUrl; } }

        public TimeSpan PollFrequency { get; set; }

        public void Start(bool synchronousConnect)
        {
            if (synchronousConnect)
            {
                // A synchronous start runs one poll on the caller's thread, and that run arms the
                // timer for later polls.
                TimerElapsed(null);
            }
            else if (timer != null)
            {
                // Fires once immediately with no period; each run re-arms the timer for a single
                // further shot.
                timer.Change(0, -1);
            }
        }

        private void TimerElapsed(object state)
        {
            try
            {
                if (IsDisposed) return;

                if (TestConnection() && (ClientsState != CommunicationState.Opened && ClientsState != CommunicationState.Opening) )
                {
                    ConnectClients();
                }
            }
            catch (Exception ex)
            {
                LogException(ex, TraceEventType.Error);
            }
            finally
            {
                Timer current = timer;
                if (current != null && !IsDisposed)
                {
                    try
                    {
                        // Re-armed only after the work finishes, so polls never overlap and the
                        // gap is PollFrequency plus run time. ObjectDisposedException is ignored
                        // because Dispose can free the timer between the check and this call.
                        current.Change(PollFrequency, TimeSpan.FromMilliseconds(Timeout.Infinite));
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
            }
        }

        public bool IsDisposed { get; private set; }
        
        public override void Dispose()
        {
            // Set before the timer is freed so a callback already running sees it and does not
            // re-arm.
            IsDisposed = true;
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
            base.Dispose();
        }
    }
#pragma warning restore 67

}
