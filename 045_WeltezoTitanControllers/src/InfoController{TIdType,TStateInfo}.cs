using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;

using Weltezo.Titan.Controllers.Info;

using Weltezo.Acw.Titan.Show;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// A generic class that provides the basic features of updating information
    /// such as <see cref="ChannelInfo"/> and <see cref="CueInfo"/> to graphical display
    /// The idea of this class is to keep uptodate information, avoid locks on the main thread and DBO's and to update a single information object
    /// once for all clients.
    /// </summary>
    /// <typeparam name="TIdType">The type of identifier used to find info</typeparam>
    /// <typeparam name="TStateInfo">The info object that stores the info</typeparam>
    public abstract class InfoController<TIdType, TStateInfo> : Controller
        where TStateInfo : Weltezo.Titan.Controllers.Info.StateInfo
    {
        private delegate void InfoItemIdHandler(TIdType id);

        /// <summary>
        /// Records whether this instance counted itself in asyncWorkQueueClients, so Dispose
        /// decrements only for started instances.
        /// </summary>
        private bool started = false;

        /// <summary>
        /// Static fields of a generic class exist once per closed type. This lock, the counter and
        /// the work queue are therefore shared only by instances with the same TIdType and
        /// TStateInfo.
        /// </summary>
        private static object asyncWorkQueueLock = new object();

        /// <summary>
        /// The number of started instances using the queue. The queue starts when this goes from 0
        /// to 1 and stops when it drops to 0 or below.
        /// </summary>
        private static int asyncWorkQueueClients = 0;

        /// <summary>
        /// Our work queue for running our async background update.
        /// It uses an id as our item type so the work done for a particular id cam be checked.
        /// It makes no sense to update the information for an id if it has already been done, as this
        /// just double our work.
        /// We do this as we don't want to update the same information twice - so 
        /// our clients can call GetChannelInfo twice and not have double the work done
        /// </summary>
        protected static InvokeQueue asyncWorkQueue = new InvokeQueue(/*useCache*/ false);

        /// <summary>
        /// Updates information (if required) for this controller on a timed basis
        /// </summary>
        protected System.Threading.Timer infoPollTimer = null;

        /// <summary>
        /// Store client map so we don't forget who is interested
        /// This is a busy  map so need to lock around it
        /// </summary>
        protected Dictionary<TIdType, List<object>> infoClients = new Dictionary<TIdType, List<object>>();

        /// <summary>
        /// This is the important Info we are collection, it is bit of a map
        /// This is a busy  map so need to lock around it
        /// </summary>
        protected Dictionary<TIdType, TStateInfo> infoMap = new Dictionary<TIdType, TStateInfo>();

        /// <summary>
        /// Lock around the client map
        /// </summary>
        protected object clientMapLock = new object();

        /// <summary>
        /// Lock around the info map
        /// </summary>
        protected object itemMapLock = new object();

        /// <summary>
        /// These delegates are created once in the constructor, so every enqueue reuses the same
        /// delegate instance.
        /// </summary>
        private readonly InfoItemIdHandler InfoItemAddedDelegate;

        private readonly InfoItemIdHandler InfoItemRemovedDelegate;

        private readonly Weltezo.Menus.VoidHandler RunUpdateEventsDelegate;

        /// <summary>
        /// Default poll time
        /// </summary>
        private readonly TimeSpan DefaultPollTime = TimeSpan.FromMilliseconds(100);
        /// <summary>
        /// Stops a second Dispose from decrementing the shared client count again.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// The update queue and concurrent update queue allow us group actions together to improve performance
        /// </summary>
        protected ConcurrentQueue<TIdType> updateQueue = new ConcurrentQueue<TIdType>();

        /// <summary>
        /// Initializes static members of the <see cref="InfoController{TIdType, TStateInfo}"/> class.
        /// </summary>
        static InfoController()
        {
            // The static constructor runs once per closed type, so each type's queue gets its own
            // exception logging.
            asyncWorkQueue.UnhandledException += asyncWorkQueue_UnhandledException;
        }

        private static void asyncWorkQueue_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ExceptionManager.LogException((Exception)e.ExceptionObject, System.Diagnostics.TraceEventType.Critical);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoController{TIdType, TStateInfo}" /> class.
        /// </summary>
        /// <param name="startThread">Whether or not to start the updating thread</param>
        protected InfoController(bool startThread)
        {
            // On registration the subclass is notified first and a refresh is queued second, both
            // on the work queue thread.
            InfoItemAddedDelegate = (TIdType id) =>
            {
                InfoItemAdded(id);
                UpdateInfoItemAsync(id);
            };

            InfoItemRemovedDelegate = InfoItemRemoved;
            RunUpdateEventsDelegate = RunUpdateEvents;

            // Without startThread this instance neither starts the queue nor counts as a client,
            // and Dispose will not decrement the count for it.
            if (startThread)
            {
                StartInfoThread();
            }
        }

        #region Thread and Async management

        /// <summary>
        /// Start's asynchronous info thread and associated threads
        /// </summary>
        protected virtual void StartInfoThread()
        {
            lock (asyncWorkQueueLock)
            {
                // A negative count is logged and reset before the start decision, so that the
                // queue can still be started.
                if (asyncWorkQueueClients < 0)
                {
                    ExceptionManager.LogException(
                        new Exception("Info controller management error, running clients count less than 0"),
                        System.Diagnostics.TraceEventType.Error);
                    asyncWorkQueueClients = 0;
                }

                ////Start these threads if we are the first managed client
                if (asyncWorkQueueClients == 0)
                {
                    ////Start our async work queue
                    asyncWorkQueue.Start(ThreadPriority.BelowNormal);
                    asyncWorkQueue.BackgroundThread = true;
                }

                asyncWorkQueueClients++;
                started = true;
            }
        }

        /// <summary>
        /// Starts the poll timer, which causes polling information to update
        /// </summary>
        protected void StartPollTimer()
        {
            // Only one timer exists at a time; further calls do nothing while it does. The first
            // tick comes one PollTime after start, with the default of 100 ms.
            if (PollRequired && infoPollTimer == null) 
            {
                infoPollTimer = new Timer(new TimerCallback(InfoPoll));
                infoPollTimer.Change(PollTime, PollTime);
            }
        }

        /// <summary>
        /// Stops the poll timer, which causes polling information toto stop being updated
        /// </summary>
        protected void StopPollTimer()
        {
            if (infoPollTimer != null) 
            {
                // Setting Infinite stops further callbacks before disposal. A callback that is
                // already running may still finish.
                infoPollTimer.Change(Timeout.Infinite, Timeout.Infinite);
                infoPollTimer.Dispose();
                infoPollTimer = null;
            }
        }

        /// <summary>
        /// Registers a client for information, this will enque a request to obtain information
        /// </summary>
        /// <param name="client">The client wishing to receive information</param>
        /// <param name="itemId">The item id related to the client</param>
        protected void RegisterInfoClient(object client, TIdType itemId)
        {
            lock (clientMapLock) 
            {
                if (!infoClients.ContainsKey(itemId)) 
                {
                    infoClients.Add(itemId, new List<object>());
                }

                // A client registering twice for the same id is counted once.
                if (!infoClients[itemId].Contains(client)) 
                {
                    infoClients[itemId].Add(client);

                    // Only update if this is the first client requesting information
                    if (infoClients[itemId].Count == 1) 
                    {
                        // Only the first client triggers registration; later clients share the
                        // same cached item.
                        EnqueRegister(itemId);
                    }
                }
            }
        }

        /// <summary>
        /// De-Registers a client for information, this will enque a request to stop obtaining information
        /// </summary>
        /// <param name="client">The client no longer wanting information</param>
        /// <param name="itemId">The item id related to the client</param>
        protected void DeRegisterInfoClient(object client, TIdType itemId)
        {
            bool info = false;
            lock (clientMapLock) 
            {
                if (infoClients.ContainsKey(itemId))
                {
                    // Remove returns false for a client that is not registered, so such a client
                    // never triggers removal.
                    if (infoClients[itemId].Remove(client))
                        info = infoClients[itemId].Count < 1;
                }
            }

            if (info) 
            {
                // This runs outside clientMapLock. It only marks the item stale and queues
                // deregistration, so the item stays in infoMap.
                RemoveInfoItem(itemId);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to force async info
        /// updates.
        /// </summary>
        public bool ForceAsyncUpdate { get; set; }

        /// <summary>
        /// Adds a stored info item
        /// </summary>
        /// <param name="id">The id to store the item with</param>
        /// <param name="item">The item to store</param>
        /// <returns>Whether the item was added</returns>
        protected virtual bool AddInfoItem(TIdType id, TStateInfo item)
        {
            // A null item is never stored. The item is marked fresh and signalled before
            // insertion, so readers do not block on it. An id that is already mapped keeps its
            // item, and the method returns false.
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

        /// <summary>
        /// Gets the Item information for the GI system.
        /// The method checks for stale information before recalculating, and won't block unless it is necessary
        /// </summary>
        /// <param name="id">The item id</param>
        /// <returns>Item information</returns>
        protected virtual TStateInfo GetInfoItem(TIdType id)
        {
            return GetInfoItem(id, GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate);
        }

        /// <summary>
        /// Gets the Item information for the GI system.
        /// The method checks for stale information before recalculating, and won't block unless it is necessary
        /// </summary>
        /// <param name="id">The item id</param>
        /// <param name="options">Options</param>
        /// <returns>Item information</returns>
        protected virtual TStateInfo GetInfoItem(TIdType id, GetInfoOptions options)
        {
            // This runs first so the map holds an entry for the id, possibly a new one, before the
            // lookup.
            this.EnsureItemExists(id, options);

            TStateInfo info = null;
            if (this.TryGetInfoItem(id, out info))
            {
                // We wait for initialisation to occur so we don't get stale letter settings initially
                if ((options & GetInfoOptions.ForceAsyncUpdate) != GetInfoOptions.ForceAsyncUpdate)
                {
                    // This wait has no timeout. With the ForceAsyncUpdate flag the caller gets the
                    // item at once, even if it is not filled yet.
                    info.WaitForInitialisation();
                }
            }

            return info;
        }

        /// <summary>
        /// Marshalled call to check if there info for a given id
        /// </summary>
        /// <param name="id">The id to get info for</param>
        /// <param name="item">Out item</param>
        /// <returns>True if the item is in the map</returns>
        protected virtual bool TryGetInfoItem(TIdType id, out TStateInfo item)
        {
            lock (itemMapLock)
            {
                item = default(TStateInfo);

                if (InfoItemExists(id))
                {
                    item = infoMap[id];
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Ensures item existence
        /// </summary>
        /// <param name="id">The item id</param>
        /// <param name="options">GetInfoOptions</param>
        protected void EnsureItemExists(TIdType id, GetInfoOptions options)
        {
            bool needToUpdate;
            bool exists;
            TStateInfo infoObject;
            // The map check runs under itemMapLock; any update runs after that lock is released.
            EnsureItemExists(id, options, out needToUpdate, out exists, out infoObject);

            if (needToUpdate)
            {
                // If it already exists, update asynchronously unless a sync update is forced
                if (exists && (options & GetInfoOptions.ForceSyncUpdateOnStale) != GetInfoOptions.ForceSyncUpdateOnStale)
                {
                    this.UpdateInfoItemAsync(id);
                }
                else if ((options & GetInfoOptions.ForceAsyncUpdate) == GetInfoOptions.ForceAsyncUpdate ||
                    (this.ForceAsyncUpdate && (options & GetInfoOptions.IgnoreForceAsyncUpdate) != GetInfoOptions.IgnoreForceAsyncUpdate))
                {
                    // The item is signalled right away, so readers get the unfilled item instead
                    // of waiting for the queued refresh.
                    UpdateInfoItemAsync(id);
                    if (infoObject != null)
                    {
                        infoObject.SignalInitialised();
                    }
                }
                else
                {
                    // The finally block signals even if the update throws, so waiting readers are
                    // not left blocked.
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

        /// <summary>
        /// Ensures item existence in a marshalled way
        /// </summary>
        /// <param name="id">The id to check for</param>
        /// <param name="options">GetInfoOptions</param>
        /// <param name="needToUpdate">Whether it needs updating to get latest information</param>
        /// <param name="exists">Whether the item infomation exists</param>
        /// <param name="infoObject">The info object</param>
        protected void EnsureItemExists(TIdType id, GetInfoOptions options, out bool needToUpdate, out bool exists, out TStateInfo infoObject)
        {
            needToUpdate = false;
            exists = false;
            infoObject = default(TStateInfo);

            lock (this.itemMapLock)
            {
                if (!this.infoMap.TryGetValue(id, out infoObject))
                {
                    // A new item is created, initialised and stored under the lock, so
                    // InitialiseInfoItem sees no concurrent access.
                    infoObject = this.CreateInfoItem(id);
                    this.InitialiseInfoItem(id, infoObject);
                    this.infoMap[id] = infoObject;
                    needToUpdate = true;
                }
                else
                {
                    exists = true;

                    if (infoObject == null)
                    {
                        // An id mapped to null always needs an update.
                        needToUpdate = true;
                    }
                    else
                    {
                        // If it exists check for update needed
                        needToUpdate = infoObject.Stale && ((options & GetInfoOptions.ForceSyncUpdateOnStale) == GetInfoOptions.ForceSyncUpdateOnStale || (options & GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate) != GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate);
                    }
                }
            }
        }

        /// <summary>
        /// Handles an item being added as info
        /// </summary>
        /// <param name="id">The item id</param>
        protected virtual void InfoItemAdded(TIdType id)
        {
        }

        /// <summary>
        /// Removes an item being added as info, it doesn't actually remove it, it just enques a remove info
        /// request
        /// </summary>
        /// <param name="id">The item id</param>
        protected void RemoveInfoItem(TIdType id)
        {
            TStateInfo info = null;
            bool found;
            lock (this.itemMapLock)
            {
                found = this.infoMap.TryGetValue(id, out info);
            }

            // An id with no entry queues nothing.
            if (found)
            {
                if (info != null)
                {
                    // A stale item fails InterestingItem, so polling skips it until a refresh
                    // clears the flag.
                    info.Stale = true;
                }

                this.EnqueDeRegister(id);
            }
        }

        /// <summary>
        /// Deleted an item when we are sure we have truely dealt with removing it
        /// </summary>
        /// <param name="id">The item id</param>
        protected void InfoItemDeleted(TIdType id)
        {
            // Unlike RemoveInfoItem, this takes the entry out of the map.
            lock (this.itemMapLock)
            {
                this.infoMap.Remove(id);
            }
        }

        /// <summary>
        /// Handles any stale info that shouldn't be present
        /// </summary>
        /// <param name="id">The id to handle the stale item for</param>
        protected virtual void InfoItemRemoved(TIdType id)
        {
        }

        /// <summary>
        /// Creates an info item to be stored in our cache
        /// </summary>
        /// <returns>The info item to be added to the store</returns>
        protected abstract TStateInfo CreateInfoItem();

        /// <summary>
        /// Creates an info item to be stored in our cache, including the id so we can identify the parent
        /// </summary>
        /// <param name="id">The id of the item</param>
        /// <returns>The info item to be added to the store</returns>
        protected virtual TStateInfo CreateInfoItem(TIdType id)
        {
            // By default the id is ignored and the parameterless overload is used.
            return CreateInfoItem();
        }

        /// <summary>
        /// Initialises the info item to be stored in our cache. We can initialise
        /// stable information that doesn't need to be locked or changed - because this is called
        /// as it is added to the store it has no threading issues
        /// </summary>
        /// <param name="id">The item id</param>
        /// <param name="info">The info object</param>
        protected virtual void InitialiseInfoItem(TIdType id, TStateInfo info)
        {
        }

        /// <summary>
        /// Updates the information of a single item
        /// </summary>
        /// <param name="id">The item id</param>
        protected virtual void UpdateInfoItem(TIdType id)
        {
            // The lookup takes the map lock. The update then runs under the item's own lock only.
            TStateInfo infoObject = null;
            lock (itemMapLock)
            {
                infoMap.TryGetValue(id, out infoObject);
            }

            if(infoObject != null)
            {
                UpdateInfoItem(id, infoObject);
            }
        }

        /// <summary>
        /// Update the information for a particular item.
        /// It is expected that we are only called on the asyncWorkQueue thread.
        /// </summary>
        /// <param name="id">The id to update information for</param>
        /// <param name="infoObject">The info object to update</param>
        protected virtual void UpdateInfoItem(TIdType id, TStateInfo infoObject)
        {
            // Locking the info object serialises concurrent updates of the same item.
            lock (infoObject)
            {
                UpdateInfoItemMarshalled(id, infoObject);
            }
        }

        /// <summary>
        /// Implementations should call this method once they have updated the appropriate info.
        /// </summary>
        /// <param name="id">The id to update information for</param>
        /// <param name="info">The info object to update</param>
        protected abstract void UpdateInfoItemMarshalled(TIdType id, TStateInfo info);

        /// <summary>
        /// Update the information in bulk, for an item.
        /// </summary>
        /// <param name="ids">The ids to update in bulk</param>
        protected virtual void UpdateInfoItemMarshalledInBulk(IEnumerable<TIdType> ids)
        {
        }

        /// <summary>
        /// Gets a value indicating whether is bulk update is supported
        /// </summary>
        protected virtual bool IsBulkInfoUpdateSupported
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Marshalled call to check if there info for a given id
        /// </summary>
        /// <param name="id">The id to get info for</param>
        /// <returns>True if it is</returns>
        protected bool InfoItemActive(TIdType id)
        {
            return InfoItemExists(id) &&
                !this.infoMap[id].Stale;
        }

        /// <summary>
        /// Marshalled call to check if there info for a given id
        /// </summary>
        /// <param name="id">The id to get info for</param>
        /// <returns>True if it is</returns>
        protected bool InfoItemExists(TIdType id)
        {
            // True only for a non-null entry; an id mapped to null counts as absent. This takes no
            // lock itself, and TryGetInfoItem calls it under itemMapLock.
            return
                this.infoMap.ContainsKey(id) &&
                this.infoMap[id] != null;
        }
        #endregion

        #region Poll event

        /// <summary>
        /// Set while a poll runs, so a timer tick that arrives during a slow poll returns at once
        /// instead of overlapping it.
        /// </summary>
        private bool inPoll = false;

        /// <summary>
        /// Goes over every item and determines if it needs to be updated
        /// </summary>
        protected void PollUpdateAllItems()
        {
            //Don't do this if a poll is already running
            if (inPoll)
                return;

            inPoll = true;

            try
            {
                List<TIdType> clients;
                lock (clientMapLock)
                {
                    // The keys are copied under the lock, so registrations during the poll do not
                    // disturb the iteration.
                    clients = new List<TIdType>(infoClients.Keys);
                }

                foreach (TIdType id in clients)
                {
                    // InterestingItem finds the id in infoMap under its lock, so an item removed
                    // since the snapshot is skipped.
                    if (InterestingItem(id) && PollItem(id))
                    {
                        PollUpdateInfoItem(id);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends only this poll; the next timer tick tries again.
                ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Warning);
            }
            finally
            {
                // The finally block clears the flag even after a failure. Otherwise every later
                // poll would return at once.
                inPoll = false;
            }
        }

        /// <summary>
        /// Updates a polled information for a single item
        /// </summary>
        /// <param name="id">The item to update value for</param>
        protected virtual void PollUpdateInfoItem(TIdType id)
        {
        }

        /// <summary>
        /// Provides a way to filter out any interesting items to poll
        /// By default an item is polled if there are interested clients
        /// and its information is not stale
        /// </summary>
        /// <param name="id">The item that is interesting</param>
        /// <returns>True if it is, false if it is not</returns>
        protected virtual bool InterestingItem(TIdType id)
        {
            lock (clientMapLock)
            {
                lock (itemMapLock)
                {
                    if (infoClients.ContainsKey(id))
                    {
                        if (infoClients[id].Count > 0)
                        {
                            TStateInfo infoObject = null;
                            if (this.infoMap.TryGetValue(id, out infoObject))
                            {
                                if (infoObject != null && !infoObject.Stale)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Provides a way to filter out any interesting items to poll - called
        /// after <see cref="InterestingItem(TIdType)"/>
        /// </summary>
        /// <param name="id">The item that is interesting</param>
        /// <returns>True if it is, false if it is not</returns>
        protected virtual bool PollItem(TIdType id)
        {
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether Whether or not polling is required
        /// </summary>
        protected virtual bool PollRequired
        {
            // Polling is off by default. StartPollTimer does nothing unless a subclass returns
            // true here.
            get { return false; }
        }

        /// <summary>
        /// Gets the PollTime for this info controller.
        /// </summary>
        protected virtual TimeSpan PollTime    
        {
            get { return DefaultPollTime; }
        }

        /// <summary>
        /// Called by our internal timer so we can update our info store
        /// </summary>
        /// <param name="state">State given to timer function</param>
        protected virtual void InfoPoll(object state)
        {
            this.PollUpdateAllItems();
        }
        #endregion

        #region Async info updates

        /// <summary>
        /// Enques a send of a new info item to the asyncWorkQueue
        /// </summary>
        /// <param name="id">The id to register</param>
        private void EnqueRegister(TIdType id)
        {
            // Registration, deregistration and updates share one queue, so they run in the order
            // they were enqueued.
            asyncWorkQueue.Invoke(InfoItemAddedDelegate, new object[] { id });
        }

        /// <summary>
        /// Enques a dereg of a new info item to the asyncWorkQueue
        /// </summary>
        /// <param name="id">The id to deregister</param>
        private void EnqueDeRegister(TIdType id)
        {
            asyncWorkQueue.Invoke(InfoItemRemovedDelegate, new object[] { id });
        }

        /// <summary>
        /// Enques an update of an info item to the asyncWorkQueue
        /// </summary>
        /// <param name="id">The id to update</param>
        protected void UpdateInfoItemAsync(TIdType id)
        {
            // Ids are de-duplicated while they wait, but one RunUpdateEvents run is queued per
            // call. For example, two calls for id 5 leave 5 queued once: the first run updates it
            // and the second finds the queue empty.
            if (!this.updateQueue.Contains(id))
            {
                this.updateQueue.Enqueue(id);
            }

            asyncWorkQueue.Invoke(RunUpdateEventsDelegate, new object[] { });
        }

        /// <summary>
        /// Runs the update events for all in the queue
        /// </summary>
        protected void RunUpdateEvents()
        {
            TIdType toProcess;
            // An empty queue does nothing, which absorbs the extra runs queued for duplicate ids.
            if (this.updateQueue.TryPeek(out toProcess))
            {
                List<TIdType> idsToProcess = new List<TIdType>();

                // Bulk mode drains every waiting id at once. Otherwise each run takes one id,
                // matching the one run queued per UpdateInfoItemAsync call.
                if (IsBulkInfoUpdateSupported)
                {
                    while (this.updateQueue.TryDequeue(out toProcess))
                    {
                        idsToProcess.Add(toProcess);
                    }

                    UpdateInfoItemMarshalledInBulk(idsToProcess);
                }
                else if (this.updateQueue.TryDequeue(out toProcess))
                {
                    UpdateInfoItem(toProcess);
                    idsToProcess.Add(toProcess);
                }

                // Only the ids processed in this run have their stale flag reset.
                this.ResetStaleFlag(idsToProcess);
            }
        }

        /// <summary>
        /// Resets stale flag after items have been updated
        /// </summary>
        /// <param name="idsToProcess">Ids that have been processed</param>
        private void ResetStaleFlag(IEnumerable<TIdType> idsToProcess)
        {
            // Locks are taken as clientMapLock then itemMapLock. Reset takes them in the same
            // order, and any new code taking both must keep that order to avoid deadlock.
            lock (this.clientMapLock)
            {
                lock(this.itemMapLock)
                {
                    foreach (TIdType id in idsToProcess)
                    {
                        TStateInfo infoObject = null;
                        List<object> clients = null;
                        if (this.infoMap.TryGetValue(id, out infoObject) && infoObject != null && infoObject.Stale)
                        {
                            // Stale is cleared only while at least one client remains, so an item
                            // deregistered in the meantime stays stale.
                            if (this.infoClients.TryGetValue(id, out clients) && clients.Count > 0)
                            {
                                infoObject.Stale = false;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Controller overrides
        /// <summary>
        /// Loads a new show - we clear our invalid info
        /// when a new show is loaded as it updates the channel type
        /// </summary>
        /// <param name="doc">The document</param>
        /// <param name="info">The show information</param>
        /// <param name="titanUpdated">If titan was updated during the load</param>
        /// <returns>True if loaded</returns>
        public override bool Load(XmlDocument doc, NewShowInformation info, out bool titanUpdated)
        {
            titanUpdated = false;
            // Entries mapped to null are removed before the base class loads the new show.
            ClearInvalidInfo();

            return base.Load(doc, info, out titanUpdated);
        }

        /// <summary>
        /// Resets the show
        /// </summary>
        public override void Reset()
        {
            lock (clientMapLock)
            {
                // Both maps are cleared under clientMapLock, so no registration can slip in
                // between the two clears.
                infoClients.Clear();
                ClearInfo();
            }

            base.Reset();
        }

        /// <summary>
        /// Clears all the contained info
        /// </summary>
        public void ClearInfo()
        {
            lock (itemMapLock)
            {
                foreach (var item in infoMap) 
                {
                    if (item.Value is IDisposable) 
                    {
                        ((IDisposable)item.Value).Dispose();
                    }

                    // Deregistration is only queued; it runs on the work queue after the map has
                    // been cleared.
                    this.EnqueDeRegister(item.Key);
                }

                infoMap.Clear();
            }
        }

        /// <summary>
        /// Clears invalid info - useful for when a new show is loaded
        /// </summary>
        public void ClearInvalidInfo()
        {
            lock (itemMapLock)
            {
                foreach (TIdType item in infoMap.Where(item => item.Value == null).Select(item => item.Key).ToList())
                {
                    infoMap.Remove(item);
                }
            }
        }

        /// <summary>
        /// Waits for the asynchronous workers to complete their operations (if latent)
        /// </summary>
        /// <param name="timeout">The timeout to wait on</param>
        /// <returns>Whether the wait finished</returns>
        public override bool WaitForAsync(TimeSpan timeout)
        {
            // Each wait gets the full timeout, so the total can reach twice the timeout; for
            // example, 2 s can take up to about 4 s. The result is true only if both waits
            // finished.
            bool waited = asyncWorkQueue.Flush((int)Math.Min(timeout.TotalMilliseconds, int.MaxValue));
            bool waited2 = base.WaitForAsync(timeout);

            return waited & waited2;
        }

        /// <summary>
        /// Disposes of this object. Flags the asyncWork Queue Thread to be stopped 
        /// when the number of clients using the queue drops to zero or below
        /// </summary>
        /// <param name="disposing">Whether managed resources are being disposed</param>
        public override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && !disposed)
                {
                    StopPollTimer();

                    lock (asyncWorkQueueLock)
                    {
                        if (started)
                        {
                            // Only started instances decrement the shared count.
                            asyncWorkQueueClients--;
                        }

                        ////Stop our threads running if we are the last managed client
                        if (asyncWorkQueueClients <= 0)
                        {
                            // The queue for this closed type stops when the last started instance
                            // is disposed. It also stops if the count is already zero.
                            asyncWorkQueue.Stop();
                        }
                    }
                }
            }
            finally
            {
                // The finally block marks the instance disposed and calls the base class even if
                // stopping the queue throws.
                disposed = true;
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
