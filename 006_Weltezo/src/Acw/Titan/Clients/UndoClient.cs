/*
 * Duplex client for the undo service. Outgoing calls (creating, deleting, undoing and redoing
 * restore points, querying limits and next steps, and notification registration) forward their
 * arguments unchanged to the base class's Channel and return its result. Incoming
 * IUndoNotifications callbacks become the public TransactionAdded and TransactionsChanged events,
 * with handler exceptions routed to RaiseUnhandledException. Callbacks may run concurrently and
 * are not marshalled to a synchronization context, so handlers cannot assume any particular
 * thread.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [CallbackBehaviorAttribute(ConcurrencyMode=ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class UndoClient : Weltezo.Acw.AcwSessionDuplexClientBase<IUndo>, IUndo, Weltezo.Acw.IAcwServiceKeepAlive, IUndoNotificationsEvents, IUndoNotifications {
        
        /// <summary>
        /// Raised from the IUndoNotifications.TransactionAdded callback with the restore point
        /// wrapped in TransactionAddedEventArgs.
        /// </summary>
        public event System.EventHandler<TransactionAddedEventArgs> TransactionAdded;
        
        /// <summary>
        /// Carries no data; handlers always receive EventArgs.Empty.
        /// </summary>
        public event System.EventHandler TransactionsChanged;
        
        public UndoClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint) {
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }
        
        /// <summary>
        /// Assigns neither ChannelBinding nor Endpoint, leaving configuration to the caller or the
        /// base class.
        /// </summary>
        public UndoClient() {
        }
        
        
        
        public virtual int CreateRestorePoint(AcwTransactionToken token, AcwProgrammerIdPair programmerIds) {
            return this.Channel.CreateRestorePoint(token, programmerIds);
        }
        
        public virtual void CreateEmptyRestorePoint(AcwTransactionToken token) {
            this.Channel.CreateEmptyRestorePoint(token);
        }
        
        public virtual void DeleteRestorePoint(int restorePointId, System.Guid transactionId, AcwClientId clientId) {
            this.Channel.DeleteRestorePoint(restorePointId, transactionId, clientId);
        }
        
        public virtual void DeleteRestorePoints(System.Collections.Generic.IEnumerable<AcwRestorePoint> restorePoints, AcwClientId clientId) {
            this.Channel.DeleteRestorePoints(restorePoints, clientId);
        }
        
        /// <summary>
        /// One of two Undo overloads: this one names a restore point and client, the one below a
        /// transaction token and transaction id; both only forward to the channel.
        /// </summary>
        public virtual void Undo(AcwRestorePoint restorePoint, AcwClientId clientId) {
            this.Channel.Undo(restorePoint, clientId);
        }
        
        public virtual void Redo(AcwRestorePoint restorePoint, AcwClientId clientId) {
            this.Channel.Redo(restorePoint, clientId);
        }
        
        public virtual void Undo(AcwTransactionToken token, System.Guid transactionId) {
            this.Channel.Undo(token, transactionId);
        }
        
        public virtual System.Collections.Generic.IEnumerable<AcwRestorePoint> GetAvailableRestorePoints(int maximumNumberOfSteps) {
            return this.Channel.GetAvailableRestorePoints(maximumNumberOfSteps);
        }
        
        public virtual int GetMaximumNumberOfAvailableRestorePoints() {
            return this.Channel.GetMaximumNumberOfAvailableRestorePoints();
        }
        
        /// <summary>
        /// Returns whatever int the channel reports for the given limit; this client does not check
        /// either value.
        /// </summary>
        public virtual int SetMaximumNumberOfUndoStepsBeforeRedoStopsWorking(int limit) {
            return this.Channel.SetMaximumNumberOfUndoStepsBeforeRedoStopsWorking(limit);
        }
        
        public virtual AcwRestorePoint GetNextUndo(AcwClientId clientId, int userId) {
            return this.Channel.GetNextUndo(clientId, userId);
        }
        
        public virtual AcwRedoIdPair GetNextRedo(AcwClientId clientId, int userId) {
            return this.Channel.GetNextRedo(clientId, userId);
        }
        
        /// <summary>
        /// Only forwards clientId; the events above fire solely when the channel invokes the
        /// IUndoNotifications callbacks further down.
        /// </summary>
        public virtual void RegisterForNotifications(AcwClientId clientId) {
            this.Channel.RegisterForNotifications(clientId);
        }
        
        public virtual void UnRegisterForNotifications(AcwClientId clientId) {
            this.Channel.UnRegisterForNotifications(clientId);
        }
        
        /// <summary>
        /// Keep-alive probe: Channel is cast to IAcwServiceKeepAlive, so a channel object lacking
        /// that interface throws InvalidCastException here.
        /// </summary>
        public virtual bool Ping() {
            return ((Weltezo.Acw.IAcwServiceKeepAlive)(this.Channel)).Ping();
        }
        
        /// <summary>
        /// Explicit implementation lets this callback share the name TransactionAdded with the
        /// public event without a clash; it is reachable only through IUndoNotifications.
        /// </summary>
        void IUndoNotifications.TransactionAdded(AcwRestorePoint info) {
            try {
                // Arguments are built only when a handler is attached, so nothing is allocated
                // while nobody listens.
                if ((this.TransactionAdded != null)) {
                    TransactionAddedEventArgs e = new TransactionAddedEventArgs();
                    e.Info = info;
                    this.TransactionAdded(this, e);
                }
            }
            catch (Exception ex) {
                // A throwing handler stops the remaining handlers in the multicast list, and the
                // exception goes to RaiseUnhandledException instead of leaving the callback.
                this.RaiseUnhandledException(ex);
            }
        }
        
        void IUndoNotifications.TransactionsChanged() {
            try {
                // Same pattern without a payload: the shared EventArgs.Empty instance is passed,
                // so no arguments object is created.
                if ((this.TransactionsChanged != null)) {
                    this.TransactionsChanged(this, System.EventArgs.Empty);
                }
            }
            catch (Exception ex) {
                this.RaiseUnhandledException(ex);
            }
        }
    }
}
