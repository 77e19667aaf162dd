namespace Weltezo.Titan.Controllers
{
    using Weltezo.General.ExceptionHandling;
    using Weltezo.General.Utilities;
    using Weltezo.Menus;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Info;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Xml;

    /// <remarks>
    /// Because UI items are not created until they are needed InfoControllers will not normally have a visual representation until they are.
    /// This means they are not showing as in use and so the thread will not be used. 
    /// In order to fix this the info controllers should be registered with the thread doing the work, and they should be deregistered when its no longer needed.
    /// A static object is registered to balance calls to clean up the thread.
    /// </remarks>
    public abstract class InfoController<TIdType> : Controller
    {
        /// <summary>
        /// Set only by StartInfoThread, so Dispose decrements the shared client count once for each
        /// controller that actually incremented it.
        /// </summary>
        bool started;

        /// <summary>
        /// Guards asyncWorkQueueClients and the Start/Stop of the shared queue. The queue and count
        /// are static, so they are shared by every InfoController with the same TIdType.
        /// </summary>
        private static object asyncWorkQueueLock = new object();
        private static int asyncWorkQueueClients;
        private static InvokeQueue asyncWorkQueue = new InvokeQueue(false);
        /// <summary>
        /// Hooks the handler once per closed generic type, because every closed type has its own
        /// static queue.
        /// </summary>
        static InfoController()
        {
            asyncWorkQueue.UnhandledException += asyncWorkQueue_UnhandledException;
        }

        private static void asyncWorkQueue_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The Titan software expects synchronous handling of exceptions from background threads so we log the exception and rely on the software to
            // tell the user something went wrong.
            ExceptionManager.LogException((Exception)e.ExceptionObject, TraceEventType.Critical);
        }

        /// <summary>
        /// Registration callbacks run on the shared queue. A newly added item is updated straight
        /// away, and its stale flag is cleared if it still has clients.
        /// </summary>
        protected InfoController(bool startThread)
        {
            InfoItemAddedDelegate = (TIdType id) =>
            {
                InfoItemAdded(id);
                UpdateInfoItemAndStaleFlag(id);
            };
            InfoItemRemovedDelegate = InfoItemRemoved;
            RunUpdateEventsDelegate = RunUpdateEvents;
            if (startThread)
            {
                StartInfoThread();
            }
        }

        /// <summary>
        /// The first client starts the shared queue and later clients only add to the count. A
        /// negative count is logged and reset to zero rather than being left to stop the queue
        /// early.
        /// </summary>
        protected virtual void StartInfoThread()
        {
            lock (asyncWorkQueueLock)
            {
                if (asyncWorkQueueClients < 0)
                {
                    ExceptionManager.LogException(new Exception("Info controller management error, running clients count less than 0"), TraceEventType.Error);
                    asyncWorkQueueClients = 0;
                }
                if (asyncWorkQueueClients == 0)
                {
                    // If this is the first client of the queue start it running
                    asyncWorkQueue.Start(ThreadPriority.BelowNormal);
                    // The worker thread is made a background thread so it does not keep the
                    // process alive.
                    asyncWorkQueue.BackgroundThread = true;
                }
                ++asyncWorkQueueClients;
                started = true;
            }
        }
        /// <summary>
        /// Maps each item id to the objects that currently use it. An id is polled only while its
        /// list is not empty.
        /// </summary>
        protected Dictionary<TIdType, List<object>> infoClients = new Dictionary<TIdType, List<object>>();
        /// <summary>
        /// A null value is allowed and means "present but must be updated". ClearInvalidInfo
        /// removes these entries.
        /// </summary>
        protected Dictionary<TIdType, StateInfo> infoMap = new Dictionary<TIdType, StateInfo>();
        protected object clientMapLock = new object();
        protected object itemMapLock = new object();
        protected Timer infoPollTimer;
        readonly TimeSpan DefaultPollTime = TimeSpan.FromMilliseconds(100);


        /// <summary>
        /// No timer is created unless a subclass sets PollRequired. When one is created, it fires
        /// every PollTime, which is 100 ms by default.
        /// </summary>
        protected void StartPollTimer()
        {
            if (PollRequired)
            {
                infoPollTimer = new Timer(new TimerCallback(InfoPoll));
                infoPollTimer.Change(PollTime, PollTime);
            }
        }

        /// <summary>
        /// Only the first distinct client of an id queues a registration. Adding the same client
        /// again does nothing.
        /// </summary>
        protected void RegisterInfoClient(object client, TIdType itemId)
        {
            lock (clientMapLock)
            {
                if (!infoClients.ContainsKey(itemId))
                {
                    infoClients.Add(itemId, new List<object>());
                }
                if (!infoClients[itemId].Contains(client))
                {
                    infoClients[itemId].Add(client);
                    if (infoClients[itemId].Count == 1)
                    {
                        EnqueRegister(itemId);
                    }
                }
            }
        }

        /// <summary>
        /// The item is removed outside clientMapLock, and only when the last client goes. Removing
        /// a client that was never registered does nothing.
        /// </summary>
        protected void DeRegisterInfoClient(object client, TIdType itemId)
        {
            bool clean = false;
            lock (clientMapLock)
            {
                if (infoClients.ContainsKey(itemId) && infoClients[itemId].Remove(client))
                {
                    clean = infoClients[itemId].Count < 1;
                }
            }
            if (clean)
            {
                RemoveInfoItem(itemId);
            }
        }

        // Signals that the low resolution polling timer should be triggering destructive info updates
        public bool ForceAsyncUpdate { get; set; }

        /// <summary>
        /// Adds a state info item
        /// </summary>
        /// <returns>True if adds the item</returns>
        /// <remarks>Note that AddInfoItem and UpdateInfoItem are differet in that UpdateInfoItem will replace an exiting item with a new one and AddInfoItem will not.</remarks>
        protected virtual bool AddInfoItem(TIdType id, StateInfo item)
        {
            // The item is marked fresh and initialised before it is published, so readers never
            // wait on an item that was added complete. If the id already exists, the item is
            // signalled but not stored, and the method returns false.
            if (item != null)
            {
                item.Stale = false;
                item.SignalInitialised();
                lock (itemMapLock)
                {
                    if (!infoMap.ContainsKey(id))
                    {
                        infoMap[id] = item;
                        return true;
                    }
                }
            }
            return false;
        }

        protected virtual StateInfo GetInfoItem(TIdType id)
        {
            return GetInfoItem(id, GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate);
        }
        /// <summary>
        /// Creates the item when it is missing. Unless ForceAsyncUpdate is requested, the method
        /// then blocks for up to 2 s until the item is initialised.
        /// </summary>
        protected virtual StateInfo GetInfoItem(TIdType id, GetInfoOptions options)
        {
            EnsureItemExists(id, options);
            StateInfo item = null;
            if (TryGetInfoItem(id, out item) && (options & GetInfoOptions.ForceAsyncUpdate) != GetInfoOptions.ForceAsyncUpdate)
            {
                item.WaitForInitialisation();
            }
            return item;
        }

        protected virtual bool TryGetInfoItem(TIdType id, out StateInfo item)
        {
            lock (itemMapLock)
            {
                item = null;
                if (InfoItemExists(id))
                {
                    item = infoMap[id];
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A stale item that exists is refreshed on the queue unless ForceSyncUpdateOnStale (a sync
        /// refresh) or GetOnStaleDoesNotTriggerAsyncUpdate (none) is set.
        /// A new or null item is updated synchronously, or asynchronously when forced. In every
        /// case it is signalled initialised, even if the update throws, so waiters are released.
        /// </summary>
        protected void EnsureItemExists(TIdType id, GetInfoOptions options)
        {
            bool needToUpdate;
            bool exists;
            StateInfo infoObject;
            EnsureItemExists(id, options, out needToUpdate, out exists, out infoObject);
            if (needToUpdate)
            {
                if (exists && (options & GetInfoOptions.ForceSyncUpdateOnStale) != GetInfoOptions.ForceSyncUpdateOnStale)
                {
                    UpdateInfoItemAsync(id);
                }
                else
                {
                    // The per-call ForceAsyncUpdate option always wins. The controller-wide flag
                    // applies only when the call does not ask for IgnoreForceAsyncUpdate.
                    if ((options & GetInfoOptions.ForceAsyncUpdate) == GetInfoOptions.ForceAsyncUpdate || 
                        ForceAsyncUpdate && (options & GetInfoOptions.IgnoreForceAsyncUpdate) != GetInfoOptions.IgnoreForceAsyncUpdate)
                    {
                        UpdateInfoItemAsync(id);
                        if (infoObject != null)
                        {
                            infoObject.SignalInitialised();
                        }
                    }
                    else
                    {
                        try
                        {
                            UpdateInfoItem(id);
                        }
                        finally
                        {
                            if (infoObject != null)
                            {
                                infoObject.SignalInitialised();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates and stores an item under itemMapLock so two callers cannot both add the same id.
        /// The created item is stale and not initialised until someone signals it.
        /// </summary>
        protected void EnsureItemExists(TIdType id, GetInfoOptions options, out bool needToUpdate, out bool exists, out StateInfo infoObject)
        {
            needToUpdate = false;
            exists = false;
            infoObject = null;
            lock (itemMapLock)
            {
                // if the particular object id doesn't exist we need to create it and add it to the list and we need to update it.
                if (!infoMap.TryGetValue(id, out infoObject))
                {
                    infoObject = CreateInfoItem(id);
                    InitialiseInfoItem(id, infoObject);
                    infoMap[id] = infoObject;
                    needToUpdate = true;
                }
                else
                {
                    exists = true;
                    if (infoObject == null)
                    {
                        needToUpdate = true;
                    }
                    else
                    {
                        // An item that exists but is stale needs an update unless the caller
                        // asks for the stale value without one and no synchronous refresh.
                        needToUpdate = infoObject.Stale && ((options & GetInfoOptions.ForceSyncUpdateOnStale) == GetInfoOptions.ForceSyncUpdateOnStale || (options & GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate) != GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate);
                    }
                }
            }
        }

        protected virtual void InfoItemAdded(TIdType id)
        {
        }

        /// <summary>
        /// Marks the item stale rather than deleting it. Cached references stay valid, and the
        /// unregister callback runs on the queue.
        /// </summary>
        protected void RemoveInfoItem(TIdType id)
        {
            StateInfo item = null;
            bool found;
            lock (itemMapLock)
            {
                found = infoMap.TryGetValue(id, out item);
            }
            if (found)
            {
                if (item != null)
                {
                    item.Stale = true;
                }
                EnqueDeRegister(id);
            }
        }

        protected void InfoItemDeleted(TIdType id)
        {
            lock (itemMapLock)
            {
                infoMap.Remove(id);
            }
        }

        protected virtual void InfoItemRemoved(TIdType id)
        {
        }

        protected virtual StateInfo CreateInfoItem(TIdType id)
        {
            return CreateInfoItem();
        }

        protected abstract StateInfo CreateInfoItem();

        protected virtual void InitialiseInfoItem(TIdType id, StateInfo info)
        {
        }

        /// <summary>
        /// The map is looked up under the lock, but the update itself runs outside it, so a slow
        /// remote call does not block the map.
        /// </summary>
        protected void UpdateInfoItem(TIdType id)
        {
            StateInfo info = null;
            lock (itemMapLock)
            {
                infoMap.TryGetValue(id, out info);
            }
            if (info != null)
            {
                UpdateInfoItem(id, info);
            }
        }

        /// <summary>
        /// Locking on the item serialises concurrent updates of the same item from the poll timer,
        /// the queue and the UI.
        /// </summary>
        protected virtual void UpdateInfoItem(TIdType id, StateInfo infoObject)
        {
            lock (infoObject)
            {
                UpdateInfoItemMarshalled(id, infoObject);
            }
        }
        protected abstract void UpdateInfoItemMarshalled(TIdType id, StateInfo info);

        /// <returns>True if the item exists and is not stale</returns>
        protected bool InfoItemActive(TIdType id)
        {
            return InfoItemExists(id) && !infoMap[id].Stale;
        }

        /// <returns>True if the item exists might be stale</returns>
        protected bool InfoItemExists(TIdType id)
        {
            return infoMap.ContainsKey(id) && infoMap[id] != null;
        }

        /// <summary>
        /// Keeps timer callbacks from overlapping: a tick that arrives while a poll is still
        /// running is skipped.
        /// </summary>
        bool inPoll = false;
        protected void PollUpdateAllItems()
        {
            if (inPoll)
            {
                return;
            }
            inPoll = true;
            try
            {
                // Copy the keys collection, to avoid locks while go over all the items,
                // and we will filter out any items that have been removed
                List<TIdType> idShortList = null;
                lock (clientMapLock)
                {
                    idShortList = new List<TIdType>(infoClients.Keys);
                }
                foreach (TIdType id in idShortList)
                {
                    // Ids come from the client snapshot; InterestingItem checks each one again
                    // against infoMap, under its lock, in case it has since been removed.
                    if (InterestingItem(id) && PollItem(id))
                    {
                        PollUpdateInfoItem(id);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e);
            }
            finally
            {
                inPoll = false;
            }
        }

        protected virtual void PollUpdateInfoItem(TIdType id)
        {
        }

        /// <summary>
        /// An item is polled only if it has clients and exists with data that is not stale.
        /// </summary>
        protected virtual bool InterestingItem(TIdType id)
        {
            lock (clientMapLock)
            {
                lock (itemMapLock)
                {
                    if (infoClients.ContainsKey(id) && infoClients[id].Count > 0)
                    {
                        StateInfo info = null;
                        if (infoMap.TryGetValue(id, out info) && info != null && !info.Stale)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        protected virtual bool PollItem(TIdType id)
        {
            return true;
        }

        protected virtual bool PollRequired
        {
            get { return false; }
        }

        protected virtual TimeSpan PollTime
        {
            get { return DefaultPollTime; }
        }

        protected virtual void InfoPoll(object state)
        {
            PollUpdateAllItems();
        }

        #region Async updates
        Queue<TIdType> updateQueue = new Queue<TIdType>();
        readonly object updateQueueLock = new object();

        private void EnqueRegister(TIdType id)
        {
            asyncWorkQueue.Invoke(InfoItemAddedDelegate, new object[] { id });
        }
        private void EnqueDeRegister(TIdType id)
        {
            asyncWorkQueue.Invoke(InfoItemRemovedDelegate, new object[] { id });
        }

        private delegate void InfoItemIdHandler(TIdType id);
        private readonly InfoItemIdHandler InfoItemAddedDelegate;
        private readonly InfoItemIdHandler InfoItemRemovedDelegate;

        /// <summary>
        /// Each id is queued at most once. Every call still queues one RunUpdateEvents, so there
        /// can be more runs than ids, and the extra runs find the queue empty.
        /// </summary>
        protected void UpdateInfoItemAsync(TIdType id)
        {
            lock (updateQueueLock)
            {
                if (!updateQueue.Contains(id))
                {
                    updateQueue.Enqueue(id);
                }
            }
            asyncWorkQueue.Invoke(RunUpdateEventsDelegate, new object[0]);
        }
        private readonly VoidHandler RunUpdateEventsDelegate;

        /// <summary>
        /// Processes exactly one id per invocation.
        /// </summary>
        private void RunUpdateEvents()
        {
            TIdType idToProcess = default(TIdType);
            bool itemsToProcess = false;
            lock (updateQueueLock)
            {
                itemsToProcess = false;
                if (updateQueue.Count > 0)
                {
                    idToProcess = updateQueue.Dequeue();
                    itemsToProcess = true;
                }
            }
            if (itemsToProcess)
            {
                UpdateInfoItemAndStaleFlag(idToProcess);
            }
        }

        /// <summary>
        /// The stale flag is cleared only if the item is still stale and still has clients after
        /// the update. An item whose last client has gone stays stale.
        /// </summary>
        private void UpdateInfoItemAndStaleFlag(TIdType idToProcess)
        {
            // We don't want to do mess around with stale flags if this object went for a new update.
            // Can do an update by
            // - the controller because something fresher is needed, a poll.
            // - a UI item
            UpdateInfoItem(idToProcess);

            // Takes clientMapLock before itemMapLock, the same order that Reset uses.
            lock (clientMapLock)
            {
                lock (itemMapLock)
                {
                    StateInfo info;
                    List<object> clients;
                    if (infoMap.TryGetValue(idToProcess, out info) && info != null && info.Stale && infoClients.TryGetValue(idToProcess, out clients) && clients.Count > 0)
                    {
                        info.Stale = false;
                    }
                }
            }
        }
        #endregion Async updates

        #region Controller inteface methods
        public override bool Load(XmlDocument doc, Weltezo.Acw.Titan.Show.NewShowInformation info, out bool titanUpdated)
        {
            //Info controller is responsible for working out if the values returned in the thread is still valid.
            //If its not it should clear the cache.
            titanUpdated = false;
            // Null placeholders are cleared before loading, so the next access to them recreates
            // and refreshes them.
            ClearInvalidInfo();
            return base.Load(doc, info, out titanUpdated);
        }

        /// <summary>
        /// Clears clients and items under clientMapLock so no registration can slip in between the
        /// two.
        /// </summary>
        public override void Reset()
        {
            lock (clientMapLock)
            {
                infoClients.Clear();
                ClearInfo();
            }
            base.Reset();
        }

        /// <summary>
        /// Removes all the known info objects from the info object map. This will trigger them to be deleted and the delete callback to be invoked.
        /// Calling this function can cause problems if the info object list is referenced from outside because these may be disposed before they 
        /// are cleaned up from wherever they are stored.
        /// </summary>
        public void ClearInfo()
        {
            lock (itemMapLock)
            {
                // Each item is disposed and queued for unregistering before the map is emptied.
                foreach (var item in infoMap)
                {
                    if (item.Value is IDisposable)
                    {
                        ((IDisposable)item.Value).Dispose();
                    }
                    EnqueDeRegister(item.Key);
                }
                infoMap.Clear();
            }
        }

        /// <summary>
        /// Remove all null entries from the title-infoObject map (for example classes inherited from StateInfo that were not used in the
        /// alchemy API stream).
        /// </summary>
        public void ClearInvalidInfo()
        {
            List<TIdType> nullInfoIds;
            lock (itemMapLock)
            {
                nullInfoIds = infoMap.Where(item => item.Value == null).Select(item => item.Key).ToList();
                foreach (var id in nullInfoIds)
                {
                    infoMap.Remove(id);
                }
            }
        }
        #endregion

        #region IDisposable implementation

        private bool disposed = false;
        public override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && !disposed)
                {
                    if (infoPollTimer != null)
                    {
                        // Stops the timer from firing but does not dispose it.
                        infoPollTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                    lock (asyncWorkQueueLock)
                    {
                        // A controller that never started the queue does not decrement the count.
                        // The queue stops once no clients remain.
                        if (started)
                        {
                            --asyncWorkQueueClients;
                        }
                        if (asyncWorkQueueClients <= 0)
                        {
                            asyncWorkQueue.Stop();
                        }
                    }
                }
            }
            finally
            {
                // Runs in finally so the base cleanup happens even if stopping the queue throws.
                disposed = true;
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
