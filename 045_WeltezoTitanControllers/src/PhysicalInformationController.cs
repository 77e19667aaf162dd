/*
 * Keeps a local cache of physical information records from the Titan model, keyed by physical id,
 * and keeps it current from Titan's Created, Deleted and Updated callbacks. When the session
 * connects it opens an information client for reads and writes and an events client for change
 * notifications. Changes made by other clients are reported through
 * PhysicalInformationObjectChanged. Property updates are not sent at once: they go through a
 * single background queue, under a transaction token that is swapped only after the queue has been
 * flushed, and each send is followed by a half-second pause. Most lookups and cache changes lock
 * on the base class's itemMapLock.
 */
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.PhysicalInformation.Events;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Titan.PixelMapper.Info;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Exposed to the menu system as "PhysicalInformation"; RegisterInterfaces registers this
    /// instance both as a provider and as the "PhysicalInformation.Controller" property.
    /// </summary>
    [MenuProvider("PhysicalInformation")]
    public class PhysicalInformationController : InfoController<int>, ITitanController, IDisposable
    {
        #region Private Fields

        /// <summary>
        /// The action used to update the information of a physical in titan.
        /// </summary>
        private Action<List<UpdateStoreInfoProperty>> updatePhysicalInformationPropertiesAction;

        /// <summary>
        /// The transaction for the currently on going updates of the physical information.
        /// </summary>
        private AcwTransactionToken updatePhysicalInfoToken;

        /// <summary>
        /// The lock for the update physical info lock.
        /// </summary>
        private object updatePhysicalInfoLock = new object();

        /// <summary>
        /// The queue used to send physical information updates to Titan.
        /// </summary>
        private InvokeQueue updatePhysicalInfoInTitanQueue = new InvokeQueue(true);

        /// <summary>
        /// The synchronization lock for the update transaction token.
        /// </summary>
        private object updatePhysicalInfoTokenLock = new object();

        /// <summary>
        /// The session to use to communicate with the Titan model.
        /// </summary>
        private ITitanSession session;

        /// <summary>
        /// The client to use for receiving updates about changes to the Titan Physical Objects.
        /// </summary>
        private TitanClientAdaptor<IPhysicalInformation, INullInterface> physicalInformationClient;

        /// <summary>
        /// The client to use for receiving updates about changes to the Titan Physical Information Objects.
        /// </summary>
        private TitanClientAdaptor<IPhysicalInformationEvents, INotifyPhysicalInformationEventsEvents> physicalInformationEventsClient;


        #endregion Private Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the PhysicalInformationController class.
        /// </summary>
        public PhysicalInformationController()
            : base(true)
        {
            // With this set, item refreshes run asynchronously by default;
            // CallbackEvents_PhysicalCreated opts out with GetInfoOptions.IgnoreForceAsyncUpdate.
            this.ForceAsyncUpdate = true;

            // The single worker that the update queue runs for every UpdatePhysicalProperties
            // overload. The new values are the only argument; the token comes from the shared
            // field.
            this.updatePhysicalInformationPropertiesAction = info =>
            {
                // Holding this lock for the whole send lets RefreshProperties clear the queue only
                // between sends, never in the middle of one.
                lock (this.updatePhysicalInfoLock)
                {
                    // The token is copied under its own lock, so an overload that swaps the token
                    // while this send runs cannot change it halfway through.
                    AcwTransactionToken token;
                    lock (this.updatePhysicalInfoTokenLock)
                    {
                        token = this.updatePhysicalInfoToken;
                    }

                    // When the list is null the call to Titan is skipped, but the half-second
                    // pause below still happens.
                    if (info != null) // Could happen if there was only the remove record and all that is left is the added record.
                    {
                        // The call is synchronous, and the pause after it runs outside the lock,
                        // so queued batches reach Titan at most about once every half second.
                        this.TitanPhysicalInfo.UpdatePhysicalInfoProperties(token, info);
                    }
                }

                //  Wait half a second before the next update.
                Thread.Sleep(500);
            };

            // Exceptions thrown on the queue's thread, including failures from Titan, are logged
            // here instead of reaching the caller that queued the work.
            this.updatePhysicalInfoInTitanQueue.UnhandledException += (o, e) =>
            {
                ExceptionManager.LogException((Exception)e.ExceptionObject, TraceEventType.Error);

            };

            // Runs on construction, so the provider and its property exist before any session is
            // attached.
            this.RegisterInterfaces();
        }

        #endregion Constructors

        #region Public Properties

        public override string XmlNodeName
        {
            get
            {
                // Element name for this controller when it is serialised.
                return "physicalInformationController";
            }
        }
        #endregion

        #region Public Methods and Constructors

        public override void RegisterInterfaces()
        {
            this.Provider.RegisterProvider(this);
            this.Provider.RegisterProperty("PhysicalInformation.Controller", this);
        }
        #endregion

        protected override void RefreshProperties()
        {
            lock (this.updatePhysicalInfoLock)
            {
                // Drops every batch still waiting in the queue, so those values are never sent.
                // The cached info items are left as they are.
                this.updatePhysicalInfoInTitanQueue.Clear();
            }

        }

        public override void InitialiseShow()
        {
            // The base work runs first; then every record Titan holds is loaded into the cache.
            // TitanPhysicalInfo must be non-null here, so a session must already be connected.
            base.InitialiseShow();
            //  Cache all information.
            foreach (PhysicalInfo info in this.TitanPhysicalInfo.GetAllPhysicalInformation())
            {
                AddInfoItem(info);
            }
        }

        /// <summary>
        /// Wraps a Titan record in a new state item and caches it under the record's own Id, so the
        /// record's Id must already be set.
        /// </summary>
        private void AddInfoItem(PhysicalInfo physicalInfo)
        {
            // The cast always succeeds, because CreateInfoItem only ever returns a
            // PhysicalInformationStateInfo.
            PhysicalInformationStateInfo infoItem = this.CreateInfoItem() as PhysicalInformationStateInfo;
            infoItem.Info = physicalInfo;

            this.AddInfoItem(physicalInfo.Id, infoItem);
        }


        #region Info Controller Overrides

        /// <summary>
        /// Factory the base class uses for new cache entries. Every entry this controller adds or
        /// refreshes has this type.
        /// </summary>
        protected override StateInfo CreateInfoItem()
        {
            return new PhysicalInformationStateInfo();
        }

        /// <summary>
        /// For registering a Titan client that is interested in information about physicals.
        /// Do not call this directly if you are using the UI controls.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="physicalId"></param>
        public new void RegisterInfoClient(object client, int physicalId)
        {
            // Passes straight through to the base class; this only makes the registration public
            // under this type.
            base.RegisterInfoClient(client, physicalId);
        }

        /// <summary>
        /// For deregistering a Titan client that is interested in information about physicals.
        /// Do not call this directly if you are using the UI controls.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="physicalId"></param>
        public new void DeRegisterInfoClient(object client, int physicalId)
        {
            base.DeRegisterInfoClient(client, physicalId);
        }

        /// <summary>
        /// Reloads one record from Titan for the base class's update pass. An existing record is
        /// synced in place rather than replaced, so anyone holding the old Info object sees the new
        /// values.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            try
            {
                PhysicalInformationStateInfo physicalInfo = info as PhysicalInformationStateInfo;
                PhysicalInfo newInfo = this.TitanPhysicalInfo.GetPhysicalInformation(id);
                // If the record is gone, no change event is raised and the cached entry is left
                // untouched.
                if (newInfo != null) // Could be null if it was removed.
                {
                    if (physicalInfo.Info == null)
                    {
                        physicalInfo.Info = newInfo;
                    }
                    else
                    {
                        physicalInfo.Info.Sync(newInfo);
                    }
                    // The item's own notification fires first, then the controller-wide Updated
                    // event. This is where Updated is raised for changes from other clients that
                    // CallbackEvents_PhysicalUpdated queues.
                    physicalInfo.OnUpdated();
                    RaisePhysicalInformationObjectChanged(id, PhysicalInformationEvents.Updated);
                }

            }
            catch (CommunicationException e)
            {
                // Only communication failures are caught here; any other exception goes to the
                // caller.
                ExceptionManager.LogException(e, TraceEventType.Error);
                lock (this.itemMapLock)
                {
                    // The id stays in the map but now holds null, so GetAllInfoItems can return
                    // null entries and lookups skip this id.
                    this.infoMap[id] = null;
                }
            }
        }

        #endregion Info Controller Overrides

        #region ITitanClient Implementation 

        public ITitanSession Session
        {
            get
            {
                return this.session;
            }
            set
            {
                // Handlers are always taken off the old session first, so assigning the same
                // session again does not attach them twice.
                if (this.session != null)
                {
                    this.session.Connected -= this.OnSessionConnected;
                    this.session.Disconnected -= this.OnSessionDisconnected;
                }

                this.session = value;
                if (this.session != null)
                {
                    this.session.Connected += this.OnSessionConnected;
                    this.session.Disconnected += this.OnSessionDisconnected;
                }
            }
        }

        /// <summary>
        /// Plain setter; OnSessionConnected and OnSessionDisconnected are the only callers shown
        /// here.
        /// </summary>
        public virtual TitanClientAdaptor<IPhysicalInformation, INullInterface> PhysicalInformationClient
        {
            get
            {
                return this.physicalInformationClient;
            }
            set
            {
                this.physicalInformationClient = value;
            }
        }

        /// <summary>
        /// Returns null when no events client is set, for example before the first connect.
        /// </summary>
        public virtual IPhysicalInformationEvents TitanPhysicalEvents
        {
            get
            {
                if (this.PhysicalInformationEventsClient != null)
                {
                    return this.PhysicalInformationEventsClient.Client;
                }
                else
                {
                    return null;
                }
            }
        }

        public virtual TitanClientAdaptor<IPhysicalInformationEvents, INotifyPhysicalInformationEventsEvents> PhysicalInformationEventsClient
        {
            get
            {
                return this.physicalInformationEventsClient;
            }
            set
            {
                // Assigning the current client again does nothing. A new client gets its three
                // callback handlers only after the old client's handlers are removed, so events
                // are never handled twice.
                if (this.physicalInformationEventsClient != value)
                {
                    if (this.physicalInformationEventsClient != null)
                    {
                        this.physicalInformationEventsClient.CallbackEvents.PhysicalCreated -=
                            this.CallbackEvents_PhysicalCreated;
                        this.physicalInformationEventsClient.CallbackEvents.PhysicalDeleted -=
                            this.CallbackEvents_PhysicalDeleted;
                        this.physicalInformationEventsClient.CallbackEvents.PhysicalUpdated -=
                            this.CallbackEvents_PhysicalUpdated;
                    }

                    this.physicalInformationEventsClient = value;

                    if (this.physicalInformationEventsClient != null)
                    {
                        this.physicalInformationEventsClient.CallbackEvents.PhysicalCreated +=
                            this.CallbackEvents_PhysicalCreated;
                        this.physicalInformationEventsClient.CallbackEvents.PhysicalDeleted +=
                            this.CallbackEvents_PhysicalDeleted;
                        this.physicalInformationEventsClient.CallbackEvents.PhysicalUpdated +=
                            this.CallbackEvents_PhysicalUpdated;
                    }
                }
            }
        }

        /// <summary>
        /// An accessor for the IPhysicalInformation object defined in Acw.Titan.
        /// </summary>
        public virtual IPhysicalInformation TitanPhysicalInfo
        {
            get
            {
                // Returns null when no client is set. Most public methods below call through this
                // without a null check, so they need a connected session.
                if (this.PhysicalInformationClient != null)
                {
                    return this.PhysicalInformationClient.Client;
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Called when a titan session has been connected to this application
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            // The information client is set first, so callbacks from the events client can already
            // read through TitanPhysicalInfo.
            this.PhysicalInformationClient =
                this.Session.GetClient<IPhysicalInformation>();

            // The first lambda sets up the events client and subscribes this session's client id
            // to all three change kinds with an allow-all filter; the second unsubscribes all of
            // them when the client is released.
            this.PhysicalInformationEventsClient =
                this.session.GetClient<IPhysicalInformationEvents, INotifyPhysicalInformationEventsEvents>(
                    c =>
                    {
                        // Sets EventFrequency on the events client to 3 before the subscriptions
                        // are made.
                        c.EventFrequency = 3;
                        c.Subscribe(PhysicalInformationEvents.Created, new AcwAllowAllEventFilter(),
                                       this.Session.ClientId.ClientId, false);
                        c.Subscribe(PhysicalInformationEvents.Deleted, new AcwAllowAllEventFilter(),
                                       this.Session.ClientId.ClientId, false);
                        c.Subscribe(PhysicalInformationEvents.Updated, new AcwAllowAllEventFilter(),
                                       this.Session.ClientId.ClientId, false);
                    }, 
                    c =>
                    {
                        c.UnSubscribeAll(this.Session.ClientId.ClientId);
                    });
        }

        /// <summary>
        /// Called when the titan session for this application has been disconnected.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            // Only the information client is cleared. After this, TitanPhysicalInfo returns null
            // until the next connect, and the events client and its handlers stay as they were.
            this.PhysicalInformationClient =
                null;
        }

        #region Callback Event Handlers

        /// <summary>
        /// Makes sure each newly created physical is in the cache before anything is told about it.
        /// If one entry throws, the rest of that batch is skipped and the error is logged.
        /// </summary>
        private void CallbackEvents_PhysicalCreated(object sender, PhysicalCreatedEventArgs e)
        {
            try
            {
                foreach (PhysicalChangedData data in e.PhysicalStates)
                {
                    this.EnsureItemExists(data.Id, GetInfoOptions.IgnoreForceAsyncUpdate);

                    // Creations made by this session's own client are cached but raise no event.
                    if (data.ClientId != this.Session.ClientId)
                    {
                        this.RaisePhysicalInformationObjectChanged(data.Id, PhysicalInformationEvents.Created);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        private void CallbackEvents_PhysicalDeleted(object sender, PhysicalDeletedEventArgs e)
        {
            try
            {
                foreach (PhysicalChangedData data in e.PhysicalStates)
                {
                    // Every deletion, including this session's own, removes the cache entry; only
                    // deletions by other clients raise an event.
                    this.RemoveInfoItem(data.Id);

                    if (data.ClientId != this.Session.ClientId)
                    {
                        this.RaisePhysicalInformationObjectChanged(data.Id, PhysicalInformationEvents.Deleted);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Updates made by this session's own client are ignored entirely. Other clients' updates
        /// are queued for an asynchronous reload, which leads to UpdateInfoItemMarshalled.
        /// </summary>
        private void CallbackEvents_PhysicalUpdated(object sender, PhysicalUpdatedEventArgs e)
        {
            try
            {
                foreach (PhysicalChangedData data in e.PhysicalStates)
                {
                    if (data.ClientId != this.Session.ClientId)
                    {
                        this.UpdateInfoItemAsync(data.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }
        /// <summary>
        /// A public delegate field, not an event. Each change carries its physical id and change
        /// kind as one tuple.
        /// </summary>
        public EventHandler<EventArgs<Tuple<int, PhysicalInformationEvents>>> PhysicalInformationObjectChanged;
        private void RaisePhysicalInformationObjectChanged(int id, PhysicalInformationEvents changeType)
        {
            // The null-conditional call means nothing happens when there are no subscribers.
            PhysicalInformationObjectChanged?.Invoke(this, new EventArgs<Tuple<int, PhysicalInformationEvents>>(Tuple.Create(id, changeType)));
        }

        #endregion Callback event handlers

        #endregion

        #region Public Methods

        public PhysicalInformationStateInfo GetPhysicalInfo(int physicalId)
        {
            // Ids of zero or below are never looked up; for example, 0 or -1 returns null at once.
            if (physicalId <= 0)
            {
                return null;
            }
            return this.GetInfoItem(physicalId, GetInfoOptions.None) as PhysicalInformationStateInfo;
        }

        public void StoreInformation(AcwTransactionToken token, PhysicalInfo physicalInfo)
        {
            // Titan assigns the id, and it is written back into the caller's object before
            // caching, so the cache key is the new id.
            physicalInfo.Id = this.TitanPhysicalInfo.StoreInformation(token, physicalInfo);
            this.AddInfoItem(physicalInfo);
        }

        public void DeleteInformation(AcwTransactionToken token, int physicalId)
        {
            // The existence check means deleting an unknown id does nothing. The cache entry is
            // removed later by the Deleted callback, not here.
            if (this.TitanPhysicalInfo.DoesInformationExist(physicalId))
            {
                this.TitanPhysicalInfo.DeleteInformation(token, physicalId);
            }
        }

        public void DeleteAllInformation(AcwTransactionToken token)
        {
            // The local cache is emptied before Titan is asked to delete, so it is empty even if
            // the Titan call then fails.
            this.ClearInfo();
            this.TitanPhysicalInfo.DeleteAllInformation(token);
        }

        /// <summary>
        /// Queues a batch under the controller's shared token. An empty list queues nothing and
        /// leaves the token unchanged.
        /// </summary>
        [MenuAction("UpdatePhysicalProperties", "Update Physical Properties", false, MenuAPIVisibility.Nothing)]
        public void UpdatePhysicalProperties(List<UpdateStoreInfoProperty> newValues, bool createNewTransaction)
        {
            if (newValues.Count > 0)
            {
                if (createNewTransaction)
                {
                    // Waits up to one second so that batches already queued are sent under the old
                    // token before it is replaced.
                    this.updatePhysicalInfoInTitanQueue.Flush(1000);
                    lock (this.updatePhysicalInfoTokenLock)
                    {
                        this.updatePhysicalInfoToken = this.Session.CreateScriptToken(null, false);
                    }
                }
                else
                {
                    // Only create a token if we don't have one as it may have been in use for a very long time.
                    if (this.updatePhysicalInfoToken == null)
                    {
                        // Double-checked: the outer test skips the lock in the common case, and
                        // the inner test stops two callers from each creating a token.
                        lock (this.updatePhysicalInfoTokenLock)
                        {
                            if (this.updatePhysicalInfoToken == null)
                            {
                                this.updatePhysicalInfoToken = this.Session.CreateScriptToken(null, false);
                            }
                        }
                    }
                }

                // Every batch is queued with the same key, 0. The worker reads the token only when
                // it runs, so the batch goes out under whatever token is current at that moment.
                this.updatePhysicalInfoInTitanQueue.UniqueInvoke(0, this.updatePhysicalInformationPropertiesAction, new object[] { newValues });
            }

        }



        /// <summary>
        /// Same as the overload above, but the caller supplies the token. It is adopted only when
        /// there is no token yet or the transaction differs.
        /// </summary>
        public void UpdatePhysicalProperties(AcwTransactionToken token, List<UpdateStoreInfoProperty> newValues)
        {
            if (newValues.Count > 0)
            {
                // Tokens are compared by TransactionId, so passing the same transaction again
                // keeps the current token and skips the flush.
                if (this.updatePhysicalInfoToken == null || token.TransactionId != this.updatePhysicalInfoToken.TransactionId)
                {
                    // Queued batches from the earlier transaction are given up to one second to
                    // finish before the token changes.
                    this.updatePhysicalInfoInTitanQueue.Flush(1000);

                    lock (this.updatePhysicalInfoTokenLock)
                    {
                        this.updatePhysicalInfoToken = token;
                    }
                }

                this.updatePhysicalInfoInTitanQueue.UniqueInvoke(0, this.updatePhysicalInformationPropertiesAction, new object[] { newValues });
            }
        }

        /// <summary>
        /// Sends all the record's properties straight to Titan without the queue or the pause,
        /// except Id, Legend, IconId, Halo and UserNumber. The local cache is not changed here.
        /// </summary>
        public void UpdatePhysicalPropertiesInTitan(AcwTransactionToken token, int physicalId, PhysicalInfo newValue)
        {
            List<UpdateStoreInfoProperty> props = new List<UpdateStoreInfoProperty>();
            foreach (var property in newValue.GetProperties())
            {
                if (property.Id != "Id" &&
                    property.Id != "Legend" &&
                    property.Id != "IconId" &&
                    property.Id != "Halo" &&
                    property.Id != "UserNumber" )
                {
                    props.Add(new UpdateStoreInfoProperty(physicalId, property.Id, property.Value));
                }
            }

            this.TitanPhysicalInfo.UpdatePhysicalInfoProperties(token, props);

        }

        public void StoreOrUpdatePhysicalPropertiesInTitan(AcwTransactionToken token, int physicalId, PhysicalInfo newValue)
        {
            // When the record does not exist yet it is stored, and Titan assigns a new id that is
            // written into newValue, so the physicalId argument is not used on that path.
            if (!this.TitanPhysicalInfo.DoesInformationExist(physicalId))
            {
                this.StoreInformation(token, newValue);
            }
            else
            {
                this.UpdatePhysicalPropertiesInTitan(token, physicalId, newValue);
            }
        }

        /// <summary>
        /// Attempts to find a physical information related to the given fixture id.
        /// </summary>
        /// <param name="fixtureId"></param>
        /// <param name="physicalInfo"></param>
        /// <returns></returns>
        public bool TryGetPhysicalInfoByFixtureId(int fixtureId, out PhysicalInformationStateInfo physicalInfo)
        {
            // Linear scan under the map lock; the first fixture-linked record whose LinkedTitanId
            // matches wins. Non-fixture records and null entries are skipped.
            lock (this.itemMapLock)
            {
                foreach (StateInfo info in this.infoMap.Values)
                {
                    PhysicalInformationStateInfo physicalStateInfo = info as PhysicalInformationStateInfo;
                    if (physicalStateInfo != null && physicalStateInfo.Info is PhysicalFixtureInformation)
                    {
                        var fixturePhysicalInfo = (PhysicalFixtureInformation)physicalStateInfo.Info;
                        if (fixturePhysicalInfo.LinkedTitanId == fixtureId)
                        {
                            physicalInfo = physicalStateInfo;
                            return true;
                        }
                    }
                }
            }
            physicalInfo = null;
            return false;
        }

        /// <summary>
        /// Matches on the id, or, when the id is 0 and captureReference is not Guid.Empty, on the
        /// record's CaptureReference. With id 0 and an empty reference, only a record whose Id is 0
        /// matches.
        /// </summary>
        public bool TryGetPhysicalInfo(int physicalId, Guid captureReference, out PhysicalInformationStateInfo physicalInfo)
        {
            // Set up front so the out value is null on every path that finds nothing.
            physicalInfo = null;
            lock (this.itemMapLock)
            {
                foreach (StateInfo info in this.infoMap.Values)
                {
                    PhysicalInformationStateInfo physicalStateInfo = info as PhysicalInformationStateInfo;
                    if (physicalStateInfo != null )
                    {
                        PhysicalInfo titanphysicalInfo = physicalStateInfo.Info;
                        if ((titanphysicalInfo != null) )
                        {
                            if ( (physicalId == 0 && captureReference != Guid.Empty && captureReference == titanphysicalInfo.CaptureReference) ||
                                 (physicalId == titanphysicalInfo.Id) )
                            {
                                physicalInfo = physicalStateInfo;
                                return true;
                            }

                        }
                    }
                }
            }
            return false;
        }

        public bool HasItems
        {
            // Reads the count without taking itemMapLock.
            get { return this.infoMap.Count > 0; }
        }

        #endregion

        public List<PhysicalInformationStateInfo> GetAllInfoItems()
        {
            lock (this.itemMapLock)
            {
                // Returns a snapshot list made under the lock. Later cache changes do not affect
                // it, and entries nulled after a communication failure show up as null.
                return this.infoMap.Values.Select(info => info as PhysicalInformationStateInfo).ToList();
            }
        }

        public AcwClientId GetLastClientUpdated()
        {
            // Read straight from Titan, so it needs a connected information client.
            return this.TitanPhysicalInfo.LastClientUpdate;
        }

        /// <summary>
        /// Waits for the flushing of the queues.
        /// </summary>
        /// <returns></returns>
        public override bool WaitForAsync(TimeSpan timeout)
        {
            // The queue and the base class each get the full timeout in turn, so the total wait
            // can be up to twice the timeout. Both run even if the first does not finish in time.
            bool completedInTime = this.updatePhysicalInfoInTitanQueue.Flush((int)timeout.TotalMilliseconds);
            bool completedInTimeBase = base.WaitForAsync(timeout);

            // True only when both the update queue and the base class's asynchronous work finished
            // within their timeouts.
            return completedInTime && completedInTimeBase;
        }


    }
}
