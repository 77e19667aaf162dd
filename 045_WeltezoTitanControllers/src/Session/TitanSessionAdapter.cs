/*
 * Forwards ITitanSession and ISessionInfo members to a replaceable ISessionConnection, returning
 * null, zero, empty values, UtcNow or the unchanged input when none is set. Assigning Session
 * first raises Disconnected to listeners and disposes every client adaptor handed out. It then
 * unsubscribes from the old connection and subscribes to the new one, raising Connected at once if
 * the new one is already connected. Both GetClient overloads record their adaptors in a locked
 * list so the next swap can dispose them. Listener exceptions are logged per handler, so one
 * failing subscriber does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.ExceptionHandling;
using Weltezo.Acw;
using Timer = System.Timers.Timer;

namespace Weltezo.Titan.Controllers.Session
{
    public class TitanSessionAdapter : ITitanSession, ISessionInfo
    {
        private ISessionConnection session;

        public ISessionConnection Session
        {
            get { return session; }
            set
            {
                // Reassigning the same connection does nothing, so listeners see no extra
                // disconnect and connect pair.
                if (session != value)
                {
                    if (session != null)
                    {
                        try
                        {
                            // Replays a disconnect to this adapter's own listeners before the
                            // swap; any exception is logged so the swap still completes.
                            this.session_Disconnected(this, EventArgs.Empty);
                        }
                        catch (Exception e)
                        {
                            ExceptionManager.LogException(e, TraceEventType.Error);
                        }
                        // Ensure we disconnect our clients.
                        DisposeAllClients();

                        // Unsubscribe from events
                        session.Connected -= this.session_Connected;
                        // Detaching from the old connection's events keeps it from raising events
                        // into this adapter after it has been replaced.
                        session.Disconnected -= this.session_Disconnected;
                    }
                    session = value;
                    if (session != null)
                    {
                        // Subscribe to events
                        session.Connected += this.session_Connected;
                        session.Disconnected += this.session_Disconnected;

                        // if connected, Let us connect the eventhandlers
                        if (session.IsConnected)
                        {
                            try
                            {
                                // A connection that is already up will not raise Connected for
                                // this subscription, so the adapter raises it itself for its
                                // listeners; failures are logged.
                                this.session_Connected(this, EventArgs.Empty);
                            }
                            catch (Exception e)
                            {
                                ExceptionManager.LogException(e, TraceEventType.Error);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds every adaptor returned by either GetClient overload, so a session swap can dispose
        /// them; access is guarded by locking this list.
        /// </summary>
        private List<TitanClientAdaptorBase> clientAdaptors = new List<TitanClientAdaptorBase>();
        /// <summary>
        /// Disposing and clearing happen under the same lock GetClient uses, so an adaptor added
        /// concurrently is either disposed now or kept for the next swap. Null entries are skipped.
        /// </summary>
        private void DisposeAllClients()
        {
            lock (clientAdaptors)
            {
                foreach (TitanClientAdaptorBase titanClientAdaptor in clientAdaptors)
                {
                    titanClientAdaptor?.Dispose();
                }
                clientAdaptors.Clear();
            }
        }

        private void session_Disconnected(object sender, EventArgs e)
        {
            try
            {
                if (Disconnected != null)
                {
                    // Calling each delegate in the invocation list separately keeps one throwing
                    // listener from stopping the later ones; the sender passed on is this adapter,
                    // not the connection.
                    foreach (EventHandler cb in Disconnected.GetInvocationList())
                    {
                        try
                        {
                            cb(this, EventArgs.Empty);
                        }
                        catch (Exception ex)
                        {
                            ExceptionManager.LogException(ex, TraceEventType.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }

        }

        /// <summary>
        /// Uses the same per-listener isolation as session_Disconnected, but without the outer
        /// catch.
        /// </summary>
        private void session_Connected(object sender, EventArgs e)
        {
            if (Connected != null)
            {
                foreach (EventHandler cb in Connected.GetInvocationList())
                {
                    try
                    {
                        cb(this, EventArgs.Empty);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Error);
                    }
                }
            }
        }

        public event EventHandler Connected;
        public event EventHandler Disconnected;

        public bool IsConnected
        {
            // False when no connection is set, and also when the connection reports that it is not
            // connected.
            get { return this.Session != null && this.Session.IsConnected; }
        }

        public string SectionName
        {
            get
            {
                return this.Session != null ? this.Session.SectionName : null;
            }
            set
            {
                if (this.Session != null) this.Session.SectionName = value;
            }
        }

        public Version SectionVersion
        {
            get
            {
                return this.Session != null ? this.Session.SectionVersion : null;
            }
            set
            {
                if (this.Session != null) this.Session.SectionVersion = value;
            }
        }

        public AcwClientId ClientId
        {
            get
            {
                // With no connection the getter returns AcwClientId.Empty and the setter discards
                // the value, the same pattern as the other session-backed properties.
                return this.Session != null ? this.Session.ClientId : AcwClientId.Empty;
            }
            set
            {
                if (this.Session != null) this.Session.ClientId = value;
            }
        }

        public int CurrentUserId
        {
            get
            {
                return this.Session != null ? this.Session.CurrentUserId : 0;
            }
            set
            {
                if (this.Session != null) this.Session.CurrentUserId = value;
            }
        }

        public AcwShowSectionRoles Role
        {
            get
            {
                return this.Session != null ? this.Session.Role : default(AcwShowSectionRoles);
            }
            set
            {
                if (this.Session != null) this.Session.Role = value;
            }
        }

        public ITitanHub TitanHub
        {
            get
            {
                return this.Session != null ? this.Session.TitanHub : null;
            }
        }

        public ITitanHubClientNotifyEvents TitanHubEvents
        {
            get
            {
                // Returns the connection itself with no null check, so this is null whenever
                // Session is null.
                return this.Session;
            }
        }

        public TitanClientAdaptor<TContract, TCallbackEvents> GetClient<TContract, TCallbackEvents>(
            Action<TContract> subscribeEventsAction, Action<TContract> unsubscribeEventsAction)
            where TContract : class
            where TCallbackEvents : class
        {
            // Requires Session to be set; with none, this call throws NullReferenceException.
            var clientAdaptor = this.Session.GetClient<TContract, TCallbackEvents>(subscribeEventsAction, unsubscribeEventsAction);
            lock (clientAdaptors)
            {
                // Recording the adaptor lets a later Session swap dispose it along with the
                // others.
                clientAdaptors.Add(clientAdaptor);
            }
            return clientAdaptor;
        }

        public TitanClientAdaptor<TContract, INullInterface> GetClient<TContract>()
            where TContract : class
        {
            var clientAdaptor = this.Session.GetClient<TContract>();
            lock (clientAdaptors)
            {
                clientAdaptors.Add(clientAdaptor);
            }
            return clientAdaptor;
        }

        public string Id
        {
            get { return this.Session != null ? this.Session.Id : null; }
        }

        public bool IsContactable
        {
            get { return this.Session != null && this.Session.IsContactable; }
        }
        public bool IsHubConnected
        {
            get { return this.Session != null && this.Session.IsHubConnected; }
        }

        public AcwTitanNetServerInformation ServerInfo
        {
            get { return this.Session != null ? this.Session.ServerInfo : null; }
        }

        public TitanEngineController.StartupStates State
        {
            get
            {
                // Reports Waiting when no connection is set.
                return this.Session != null ? this.Session.State : TitanEngineController.StartupStates.Waiting;
            }
        }

        public event EventHandler StatusChanged;

        #region Methods

        public AcwTransactionToken CreateScriptToken(string description = null, bool system = false)
        {
            return this.Session == null ? null : this.Session.CreateScriptToken(description, system);
        }

        public AcwTransactionToken CreateToken(string description = null)
        {
            return this.Session != null ? this.Session.CreateToken(description) : null;
        }

        public AcwTransactionToken CreateProgrammerToken(string description = null)
        {
            // Returns AcwTransactionToken.Null whether or not a connection is set, while the other
            // token methods return null when there is none.
            return AcwTransactionToken.Null;
        }

        public AcwTransactionToken CreatePropertyEditToken(int titanId, string propertyId, string description = null)
        {
            return this.Session != null ? this.Session.CreatePropertyEditToken(titanId, propertyId, description) : null;
        }

        public void ClearPropertyEditScriptToken()
        {
            if (this.Session != null) this.Session.ClearPropertyEditScriptToken();
        }

        /// <summary>
        /// Get The Current Titan Server Time 
        /// </summary>
        public DateTime GetServerTime()
        {
            // Falls back to the local UtcNow, so callers still get a time without a connection.
            return this.Session != null ? this.Session.GetServerTime() : DateTime.UtcNow;
        }

        /// <summary>
        /// Convert local station time to server time
        /// </summary>
        public DateTime ConvertLocalTimeToServerTime(DateTime panelTimeStamp)
        {
            // Without a connection the timestamp comes back unchanged, which matches
            // ServerTimeOffset reporting TimeSpan.Zero in that case.
            return this.Session != null ? this.Session.ConvertLocalTimeToServerTime(panelTimeStamp) : panelTimeStamp;
        }

        public TimeSpan ServerTimeOffset
        {
            get
            {
                return this.Session != null ? this.Session.ServerTimeOffset : TimeSpan.Zero;
            }
            set
            {
                if (this.Session != null) this.Session.ServerTimeOffset = value;
            }
        }
        #endregion
    }
}
