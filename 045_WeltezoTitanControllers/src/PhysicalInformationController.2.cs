/*
 * Keeps a local map of physical information items that mirrors the Titan service, and sends
 * property edits back to it. Connecting a session creates the service client. Its
 * PhysicalInformationUpdated callbacks add, refresh or remove map entries and raise
 * PhysicalInformationObjectChanged. Property edits are queued on a background InvokeQueue and sent
 * under the current transaction token, and a new token is installed only after the queue is
 * flushed. Lookups scan infoMap under itemMapLock, which this class shares with its InfoController
 * base.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using System.ComponentModel;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// A controller for any physical information in Titan.
    /// </summary>
    [MenuProvider("PhysicalInformation")]
    public class PhysicalInformationController : InfoController<int>, ITitanController
    {
        #region Fields

        /// <summary>
        /// The work item for each queued batch: it reads the current token, sends the batch to
        /// Titan and then pauses.
        /// </summary>
        private Action<List<UpdateStoreInfoProperty>> updatePhysicalInformationPropertiesAction;
        private AcwTransactionToken updatePhysicalInfoToken;
        private ITitanSession session;
        private TitanClientAdaptor<IPhysicalInformation, IPhysicalInformationStatusEvents> physicalInformationClient;
        /// <summary>
        /// Held around every send and around RefreshProperties clearing the queue, so a clear never
        /// runs while a batch is being sent.
        /// </summary>
        private object updatePhysicalInfoLock = new object();
        private InvokeQueue updatePhysicalInfoInTitanQueue = new InvokeQueue(true);
        /// <summary>
        /// Guards only the token field, so the token can be replaced while a send is in progress.
        /// </summary>
        private object updatePhysicalInfoTokenLock = new object();

        #endregion

        #region Constructor

        public PhysicalInformationController()
            : base(true) // Force asynchronous updates
        {
            ForceAsyncUpdate = true;

            this.updatePhysicalInformationPropertiesAction = (List<UpdateStoreInfoProperty> info) =>
                {
                    AcwTransactionToken token;

                    lock (this.updatePhysicalInfoLock)
                    {
                        lock (this.updatePhysicalInfoTokenLock)
                        {
                            // The token is copied under its own lock, so a batch keeps the token
                            // it started with even if another thread replaces the token during the
                            // send.
                            token = this.updatePhysicalInfoToken;
                        }


                        
                        if (info != null)
                        {
                            this.TitanPhysicalInfo.UpdatePhysicalInfoProperties(token, info);
                        }
                    }

                    // The half-second pause comes after the send lock is released, so
                    // RefreshProperties can still clear the queue during it.
                    System.Threading.Thread.Sleep(500);
                };

            // Any exception thrown by a queued send is logged here and does not leave the queue.
            this.updatePhysicalInfoInTitanQueue.UnhandledException += (object o, System.UnhandledExceptionEventArgs e) =>
                {
                    Weltezo.General.ExceptionHandling.ExceptionManager.LogException((Exception)e.ExceptionObject, TraceEventType.Error);
                };
            RegisterInterfaces();
        }

        public override void RegisterInterfaces()
        {
            // Registers the controller as a menu provider and also under the name
            // "PhysicalInformation.Controller".
            Provider.RegisterProvider(this);
            Provider.RegisterProperty("PhysicalInformation.Controller", this);
        }

        #endregion

        protected override void RefreshProperties()
        {
            lock (this.updatePhysicalInfoLock)
            {
                // Drops queued batches that have not started yet; a send already in progress
                // finishes first because it holds the same lock.
                this.updatePhysicalInfoInTitanQueue.Clear();
            }
        }

        public override string XmlNodeName
        {
            get { return "physicalInformationController"; }
        }

        public override void InitialiseShow()
        {
            base.InitialiseShow();

            // Adds an entry for every item the service returns. This needs a connected client,
            // because TitanPhysicalInfo is null without one.
            foreach (var info in this.TitanPhysicalInfo.GetAllPhysicalInformation())
            {
                this.AddInfoItem(info);
            }
        }

        private void AddInfoItem(PhysicalInfo physicalInfo)
        {
            // The cast works because CreateInfoItem below returns a PhysicalInformationStateInfo.
            var stateInfo = this.CreateInfoItem() as PhysicalInformationStateInfo;
            stateInfo.Info = physicalInfo;
            this.AddInfoItem(physicalInfo.Id, stateInfo);
        }

        #region Info Controller

        protected override StateInfo CreateInfoItem()
        {
            return new PhysicalInformationStateInfo();
        }

        public void RegisterInfoClient(object client, int physicalId)
        {
            base.RegisterInfoClient(client, physicalId);
        }

        public void DeRegisterInfoClient(object client, int physicalId)
        {
            base.DeRegisterInfoClient(client, physicalId);
        }

        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            try
            {
                var physicalInfo = info as PhysicalInformationStateInfo;
                PhysicalInfo updatedInfo = TitanPhysicalInfo.GetPhysicalInformation(id);
                // If the service returns null, the local entry stays as it is and no event is
                // raised.
                if (updatedInfo != null)
                {
                    // The first load attaches the object. Later loads Sync into that same object,
                    // so its Legend handler stays attached.
                    if (physicalInfo.Info == null)
                    {
                        physicalInfo.Info = updatedInfo;
                    }
                    else
                    {
                        physicalInfo.Info.Sync(updatedInfo);
                    }
                    physicalInfo.OnUpdated();

                    RaisePhysicalInformationObjectChanged(id, PhysicalInformationChangeType.Updated);
                }
            }
            catch (CommunicationException e)
            {
                Weltezo.General.ExceptionHandling.ExceptionManager.LogException(e, TraceEventType.Error);
                // After a communication failure the entry is set to null under itemMapLock; it is
                // not removed.
                lock (itemMapLock)
                    infoMap[id] = null;
            }
        }

        public ITitanSession Session
        {
            get { return this.session; }
            set
            {
                // Handlers are moved from the old session to the new one, and setting null only
                // detaches them.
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

        public virtual TitanClientAdaptor<IPhysicalInformation, IPhysicalInformationStatusEvents> PhysicalInformationClient
        {
            get { return physicalInformationClient; }
            set
            {
                // Assigning the same client again does nothing; replacing it moves the
                // PhysicalInformationUpdated handler, and null detaches it.
                if (!object.ReferenceEquals(this.physicalInformationClient, value))
                {
                    if (this.physicalInformationClient != null)
                    {
                        this.physicalInformationClient.CallbackEvents.PhysicalInformationUpdated -= titan_PhysicalInformationUpdated;
                    }

                    this.physicalInformationClient = value;

                    if (this.physicalInformationClient != null)
                    {
                        this.physicalInformationClient.CallbackEvents.PhysicalInformationUpdated += titan_PhysicalInformationUpdated;
                    }
                }
            }
        }

        public virtual IPhysicalInformation TitanPhysicalInfo
        {
            get
            {
                // Returns null while disconnected, so every Titan call in this class needs a
                // connected session.
                if (PhysicalInformationClient != null)
                {
                    return PhysicalInformationClient.Client;
                }
                else
                {
                    return null;
                }
            }
        }

        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            // The client is created with lambdas that register and unregister notifications for
            // this session's ClientId. Assigning it attaches the update handler.
            this.PhysicalInformationClient = this.Session.GetClient<IPhysicalInformation, IPhysicalInformationStatusEvents>(c => c.RegisterPhysicalInfoNotification(this.Session.ClientId),
                                                                                                                           c => c.UnRegisterPhysicalInfoNotification(this.Session.ClientId));
        }

        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            // Clearing the client detaches the update handler, and TitanPhysicalInfo becomes null.
            this.PhysicalInformationClient = null;
        }

        #endregion

        #region Update From Info

        private void titan_PhysicalInformationUpdated(object sender, EventArgs e)
        {
            try
            {
                var physicalInfoUpdated = e as PhysicalInformationUpdatedEventArgs;
                // Notifications carrying this session's own ClientId are ignored. StoreInformation
                // and DeleteInformation already update the local map for changes made from this
                // client.
                if (physicalInfoUpdated != null && physicalInfoUpdated.ClientId != this.Session.ClientId)
                {
                    switch (physicalInfoUpdated.ChangeType)
                    {
                        case PhysicalInformationChangeType.Updated:
                            // An Updated notification only queues a refresh. The changed event is
                            // raised later from UpdateInfoItemMarshalled, and only if the service
                            // returns data.
                            this.UpdateInfoItemAsync(physicalInfoUpdated.ElementId);
                            break;

                        case PhysicalInformationChangeType.Added:
                            // An Added notification creates the entry with IgnoreForceAsyncUpdate
                            // and then raises the event straight away.
                            EnsureItemExists(physicalInfoUpdated.ElementId, InfoController<int>.GetInfoOptions.IgnoreForceAsyncUpdate);
                            RaisePhysicalInformationObjectChanged(physicalInfoUpdated.ElementId, physicalInfoUpdated.ChangeType);
                            break;

                        case PhysicalInformationChangeType.Deleted:
                            // A Deleted notification removes the entry before the event is raised,
                            // so handlers no longer find the item.
                            RemoveInfoItem(physicalInfoUpdated.ElementId);
                            RaisePhysicalInformationObjectChanged(physicalInfoUpdated.ElementId, physicalInfoUpdated.ChangeType);
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                // Every exception from handling a notification is logged here and is not passed
                // back to the service client.
                Weltezo.General.ExceptionHandling.ExceptionManager.LogException(exception, TraceEventType.Error);
            }
        }

        public event EventHandler<EventArgs<Tuple<int, PhysicalInformationChangeType>>> PhysicalInformationObjectChanged;

        private void RaisePhysicalInformationObjectChanged(int id, PhysicalInformationChangeType changeType)
        {
            // Handlers run on the thread that raised the change, which is either the service
            // callback thread or the thread running UpdateInfoItemMarshalled.
            if (this.PhysicalInformationObjectChanged != null)
            {
                this.PhysicalInformationObjectChanged(this, new EventArgs<Tuple<int, PhysicalInformationChangeType>>(new Tuple<int, PhysicalInformationChangeType>(id, changeType)));
            }
        }

        #endregion

        #region Get Controller Info (Adapted From PlaybackController)

        public PhysicalInformationStateInfo GetPhysicalInfo(int physicalId)
        {
            // Ids of 0 or less return null without touching the map.
            if (physicalId <= 0)
            {
                return null;
            }
            else
            {
                return this.GetInfoItem(physicalId, InfoController<int>.GetInfoOptions.None) as PhysicalInformationStateInfo;
            }
        }

        #endregion

        #region Titan Interface

        public void StoreInformation(AcwTransactionToken token, PhysicalInfo physicalInfo)
        {
            // The id that the service assigns is written back into physicalInfo before the entry
            // is added, so the entry is keyed by that id.
            physicalInfo.Id = this.TitanPhysicalInfo.StoreInformation(token, physicalInfo);
            this.AddInfoItem(physicalInfo);
        }

        public void DeleteInformation(AcwTransactionToken token, int physicalId)
        {
            // An id the service does not know changes nothing, either on the service or in the
            // map.
            if (this.TitanPhysicalInfo.DoesInformationExist(physicalId))
            {
                this.TitanPhysicalInfo.DeleteInformation(token, physicalId);
                RemoveInfoItem(physicalId);
            }
        }

        public void DeleteAllInformation(AcwTransactionToken token)
        {
            // The local map is cleared before the service call, so it is empty even if that call
            // throws.
            ClearInfo();
            this.TitanPhysicalInfo.DeleteAllInformation(token);
        }


        [MenuAction("UpdatePhysicalProperties", "Update Physical Properties", false)]
        public void UpdatePhysicalProperties(List<UpdateStoreInfoProperty> newValues, bool createNewTransaction)
        {
            // An empty list does nothing; a null list throws NullReferenceException.
            if (newValues.Count > 0)
            {
                if (createNewTransaction)
                {
                    // The queue is flushed before the token is replaced, so batches already queued
                    // are not sent under the new script token.
                    this.updatePhysicalInfoInTitanQueue.Flush(1000);
                    lock (this.updatePhysicalInfoTokenLock)
                    {
                        this.updatePhysicalInfoToken = this.Session.CreateScriptToken(null);
                    }
                }
                this.updatePhysicalInfoInTitanQueue.UniqueInvoke(0, this.updatePhysicalInformationPropertiesAction, newValues);
            }
        }

        public void UpdatePhysicalProperties(AcwTransactionToken token, List<UpdateStoreInfoProperty> newValues)
        {
            if (newValues.Count > 0)
            {
                // The token is replaced only when none is held or the transaction id differs.
                // Edits within the same transaction are added to the queue with no flush.
                if (this.updatePhysicalInfoToken == null || token.TransactionId != this.updatePhysicalInfoToken.TransactionId)
                {
                    this.updatePhysicalInfoInTitanQueue.Flush(1000);
                    lock (this.updatePhysicalInfoTokenLock)
                    {
                        this.updatePhysicalInfoToken = token;
                    }
                }
                this.updatePhysicalInfoInTitanQueue.UniqueInvoke(0, this.updatePhysicalInformationPropertiesAction, newValues);
            }
        }

        public void UpdatePhysicalPropertiesInTitan(AcwTransactionToken token, int physicalId, PhysicalInfo newValue)
        {
            var updatedProperties = new List<UpdateStoreInfoProperty>();
            foreach (var property in newValue.GetProperties())
            {
                // Id, Legend, IconId, Halo and UserNumber are never sent. Every other property is
                // sent as an UpdateStoreInfoProperty tagged with physicalId, in one call.
                if (property.Id == "Id" ||
                    property.Id == "Legend" ||
                    property.Id == "IconId" ||
                    property.Id == "Halo" ||
                    property.Id == "UserNumber")
                {
                    continue;
                }

                updatedProperties.Add(new UpdateStoreInfoProperty(physicalId, property.Id, property.Value));
            }
            this.TitanPhysicalInfo.UpdatePhysicalInfoProperties(token, updatedProperties);
        }

        public void StoreOrUpdatePhysicalPropertiesInTitan(AcwTransactionToken token, int physicalId, PhysicalInfo newValue)
        {
            if (!this.TitanPhysicalInfo.DoesInformationExist(physicalId))
            {
                // On this path the id comes from the service and is written into newValue, so the
                // physicalId argument is not used.
                StoreInformation(token, newValue);
            }
            else
            {
                UpdatePhysicalPropertiesInTitan(token, physicalId, newValue);
            }
        }

        public bool TryGetPhysicalInfoByFixtureId(int fixtureId, out PhysicalInformationStateInfo physicalInfo)
        {
            lock (itemMapLock)
            {
                // Scans every entry and returns the first PhysicalFixtureInformation whose
                // LinkedTitanId equals fixtureId. Entries of other types and null entries are
                // passed over.
                foreach (var info in infoMap.Values)
                {
                    PhysicalInformationStateInfo stateInfo = info as PhysicalInformationStateInfo;
                    if (stateInfo != null)
                    {
                        var fixtureInfo = stateInfo.Info as PhysicalFixtureInformation;
                        if (fixtureInfo != null)
                        {
                            if (fixtureInfo.LinkedTitanId == fixtureId)
                            {
                                physicalInfo = stateInfo;
                                return true;
                            }
                        }
                    }
                }
            }

            physicalInfo = null;
            return false;
        }

        /// <summary>
        /// Try to get an information item identified by (in order)
        /// * Titan ID
        /// * Capture Reference
        /// </summary>
        public bool TryGetPhysicalInfo(int physicalId, Guid captureReference, out PhysicalInformationStateInfo physicalInfo)
        {
            physicalInfo = null;
            lock (itemMapLock)
            {
                foreach (var info in infoMap.Values)
                {
                    PhysicalInformationStateInfo physicalStateInfo = info as PhysicalInformationStateInfo;
                    if (physicalStateInfo != null)
                    {
                        PhysicalInfo physicalInfoData = physicalStateInfo.Info;

                        if (physicalInfoData != null)
                        {
                            // A non-zero physicalId matches on Id alone; for example, 7 finds the
                            // entry with Id 7. With physicalId 0 and a non-empty captureReference,
                            // the entry with that CaptureReference also matches. The first match
                            // in map order wins.
                            if ((physicalId == 0 && captureReference != Guid.Empty && captureReference == physicalInfoData.CaptureReference) ||
                                physicalId == physicalInfoData.Id)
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
            // Reads the count without itemMapLock, and entries set to null after a communication
            // failure still count.
            get { return infoMap.Count > 0; }
        }

        public List<PhysicalInformationStateInfo> GetAllInfoItems()
        {
            lock (itemMapLock)
            {
                // Returns a copy taken under the lock, so later map changes don't affect it;
                // entries set to null come back as null.
                return infoMap.Values.Select(info => info as PhysicalInformationStateInfo).ToList();
            }
        }

        #endregion

        public AcwClientId GetLastClientUpdated()
        {
            // Passes LastClientUpdate through from the service client, so a connected session is
            // needed.
            return this.TitanPhysicalInfo.LastClientUpdate;
        }
    }
}
