namespace Weltezo.Titan.Controllers
{
    using Weltezo.Acw;
    using Weltezo.Acw.Titan;
    using Weltezo.Acw.Titan.Clients;
    using Weltezo.Acw.Titan.Exceptions;
    using Weltezo.Acw.Titan.PixelMapper;
    using Weltezo.General.ExceptionHandling;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Info;
    using Weltezo.Titan.Controllers.Session;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Wintellect.PowerCollections;
    using System.ServiceModel;
    using Weltezo.Acw.Events;
    using Weltezo.Titan.PixelMapper.Info;

    /// <summary>
    ///   Represents the PixelMap controller.
    /// </summary>
    public class PixelMapController : InfoController<int>, ITitanController, IHandleFunctionProvider
    {
        /// <summary>
        ///   The Titan Id map
        /// </summary>
        private TitanToHandleMap<PixelMapEffectHandle> titanIdMap;

        /// <summary>
        /// Handle id map
        /// </summary>
        private Dictionary<int, PixelMapHandleBase> handleIdMap = new Dictionary<int, PixelMapHandleBase>();

        /// <summary>
        ///   The disposed flag.
        /// </summary>
        private bool disposed;

        /// <summary>
        ///   The Titan server session
        /// </summary>
        private ITitanSession session;

        /// <summary>
        ///   The pixelmap client.
        /// </summary>
        protected TitanClientAdaptor<IPixelMapper, INullInterface> PixelMapperClient;

        /// <summary>
        ///   The pixelmap events client.
        /// </summary>
        private TitanClientAdaptor<IPixelMapperEvents, INotifyPixelMapperEventsEvents> titanPixelMapperEventsClient;

        /// <summary>
        ///   Initialize a new instance of the <see cref="PixelMapController" /> class.
        /// </summary>
        public PixelMapController(HandleController handles, FixtureController fixtures)
            : base(true)
        {
            this.Handles = handles;
            this.Fixtures = fixtures;
            this.TitanIdMap = new TitanToHandleMap<PixelMapEffectHandle>(this.Handles);
            this.LiveEffects = new List<PixelMapEffectHandle>();

            // This controller handles actions for all four handle types, so deletes and other
            // handle actions on them are routed here.
            this.Handles.RegisterHandleActionsController(typeof(PixelMapEffectHandle), this);
            this.Handles.RegisterHandleActionsController(typeof(PixelMapHandleBase), this);
            this.Handles.RegisterHandleActionsController(typeof(PixelMapElementHandle), this);
            this.Handles.RegisterHandleActionsController(typeof(PixelMapAnimationHandle), this);

            this.RegisterInterfaces();
            // Polling starts at construction; the server is only reachable once a session has
            // connected and set the client.
            StartPollTimer();
        }

        /// <summary>
        ///   Initialize a new instance of the <see cref="PixelMapController" /> class.
        /// </summary>
        public PixelMapController()
            : base(false)
        {
        }

        /// <summary>
        ///   Dispose the PixelMap controller.
        /// </summary>
        /// <param name="disposing">
        ///   True to dispose managed resources as well, False to 
        ///   only release unmanaged resources.
        /// </param>
        public override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && !this.disposed)
                {
                    // The TitanIdMap setter disposes the old map before storing null. After this,
                    // methods that use either map must not be called.
                    this.TitanIdMap = null;
                    this.HandleIdMap = null;
                }
            }
            finally
            {
                // The finally block sets the flag and calls the base even if disposing the map
                // throws.
                this.disposed = true;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        ///   Register interfaces.
        /// </summary>
        public override void RegisterInterfaces()
        {
            // Converters and the controller property are registered under the "PixelMapper" names
            // used to find this controller.
            this.Provider.RegisterConverters(this, "PixelMapper");
            this.Provider.RegisterProperty("PixelMapper.Controller", this);
        }

        /// <summary>
        ///   Use this function to refresh properties.
        /// </summary>
        protected override void RefreshProperties()
        {
        }

        /// <summary>
        ///   Gets the xml node name
        /// </summary>
        public override string XmlNodeName
        {
            get 
            {
                return "pixelMapController"; 
            }
        }

        /// <summary>
        ///   Gets or sets the Titan server session
        /// </summary>
        public ITitanSession Session
        {
            get
            {
                return this.session;
            }

            set
            {
                // Handlers are moved from the old session to the new one; a null value just
                // detaches.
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

                // Only child controllers that are ITitanController receive the new session,
                // including null.
                foreach (Controller controller in this.childControllers)
                {
                    if (controller is ITitanController)
                    {
                        ((ITitanController)controller).Session = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the HandleController
        /// </summary>
        protected HandleController Handles { get; set; }

        /// <summary>
        ///   Gets the fixture controller
        /// </summary>
        protected FixtureController Fixtures { get; set; }

        /// <summary>
        ///   Gets or sets the Programmer controller
        /// </summary>
        public ProgrammerController Programmer { get; set; }

        /// <summary>
        ///   Gets the PixelMapper events client.
        /// </summary>
        protected TitanClientAdaptor<IPixelMapperEvents, INotifyPixelMapperEventsEvents> PixelMapperEventsClient
        {
            get
            {
                return this.titanPixelMapperEventsClient;
            }

            set
            {
                // Assigning the current client again is a no-op, so handlers are never attached
                // twice.
                if (this.titanPixelMapperEventsClient != value)
                {
                    // Handlers are detached from the old client before it is replaced so it can no
                    // longer call into this controller.
                    if (this.titanPixelMapperEventsClient != null)
                    {
                        this.titanPixelMapperEventsClient.CallbackEvents.PixelMapperLiveStateChanged -= this.OnLiveStateChanged;
                        this.titanPixelMapperEventsClient.CallbackEvents.PixelMapperStructureChanged -= this.OnStructureChanged;
                    }

                    this.titanPixelMapperEventsClient = value;

                    if (this.titanPixelMapperEventsClient != null)
                    {
                        this.titanPixelMapperEventsClient.CallbackEvents.PixelMapperLiveStateChanged += this.OnLiveStateChanged;
                        this.titanPixelMapperEventsClient.CallbackEvents.PixelMapperStructureChanged += this.OnStructureChanged;
                    }
                }
            }
        }

        /// <summary>
        ///   Gets the underlying PixelMapper service instance
        /// </summary>
        public virtual IPixelMapper TitanPixelMapper
        {
            get { return this.PixelMapperClient != null ? this.PixelMapperClient.Client : null; }
        }

        /// <summary>
        ///   The Titan Pixelmap Id map.
        /// </summary>
        private TitanToHandleMap<PixelMapEffectHandle> TitanIdMap
        {
            get
            {
                return this.titanIdMap;
            }

            set
            {
                if (this.titanIdMap != null)
                {
                    // Assigning a new map, or null, disposes the previous one.
                    this.titanIdMap.Dispose();
                }

                this.titanIdMap = value;
            }
        }

        /// <summary>
        ///   Called when the session is connected.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event args.</param>
        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            // The command client is assigned before the events client subscribes, because the
            // event handlers call TitanPixelMapper and need it in place when the first event
            // arrives.
            this.PixelMapperClient = this.Session.GetClient<IPixelMapper>();

            this.PixelMapperEventsClient =
                this.Session.GetClient<IPixelMapperEvents, INotifyPixelMapperEventsEvents>(
                        c =>
                        {
                             // Both event kinds are subscribed with an allow-all filter under this
                             // session's client id; the second lambda undoes this with
                             // UnSubscribeAll for the same id.
                             c.Subscribe(PixelMapperEvents.EffectChanged, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId, false);
                             c.Subscribe(PixelMapperEvents.StructureChanged, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId, false);
                             c.EventFrequency = 8;
                        },
                        c => c.UnSubscribeAll(this.Session.ClientId.ClientId));
        }

        /// <summary>
        ///   Called when the session is disconnected.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event args.</param>
        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            // Clearing the events client through its setter unhooks the event handlers. After this
            // TitanPixelMapper returns null, so server calls must not be made until the session
            // connects again.
            this.PixelMapperClient = null;
            this.PixelMapperEventsClient = null;
        }

        /// <summary>
        ///   Gets the list of currently live pixelmaps
        /// </summary>
        public List<PixelMapEffectHandle> LiveEffects { get; protected set; }

        /// <summary>
        /// Gets the live effects
        /// </summary>
        /// <returns>List of all live effects</returns>
        protected List<PixelMapEffectHandle> GetLiveEffects()
        {
            // Each server id is mapped to its handle; ids not yet mapped get a new handle claimed
            // from the handle controller. An id whose effect no longer exists yields null.
            return this.TitanPixelMapper.GetLiveEffects().Select(id => GetHandle(id)).ToList();
        }

        /// <summary>
        /// Gets the live effect ids
        /// </summary>
        /// <returns>A list of live effect ids</returns>
        public IEnumerable<int> GetLiveEffectIds()
        {
            // Ids come straight from the server on every call, not from the cached LiveEffects.
            return this.TitanPixelMapper.GetLiveEffects();
        }

        /// <summary>
        /// Update the live effects on the controller and compare against server
        /// </summary>
        public void UpdateLiveEffects()
        {
            var liveEffects = GetLiveEffects();

            // EqualCollections compares element by element in order, so the same effects returned
            // in a different order still count as a change and trigger the fixture notification.
            if (!Wintellect.PowerCollections.Algorithms.EqualCollections(this.LiveEffects, liveEffects))
            {
                // Collect all fixtures that are in current live effects
                var allFixturesInEffects = new HashSet<int>();
                // Fixtures from the old live list are collected before it is replaced, so fixtures
                // that just stopped being driven by an effect are notified as well as those that
                // just started. Moving this loop after the assignment below would lose the old
                // set.
                for (var i = 0; i < LiveEffects.Count; i++)
                {
                    var liveEffectInfo = LiveEffects[i].Info;
                    if (liveEffectInfo != null)
                    {
                        var pixelMapInfo = liveEffectInfo.EffectInfo;
                        if (pixelMapInfo != null)
                        {
                            foreach (var fixtureId in pixelMapInfo.EffectFixtureControls.Keys)
                            {
                                allFixturesInEffects.Add(fixtureId);
                            }
                        }
                    }
                }

                // The list is replaced, not updated in place, so a caller holding the old list
                // keeps the old contents.
                this.LiveEffects = liveEffects;

                // Collect all fixtures that are in new live effects list
                for (var i = 0; i < this.LiveEffects.Count; i++)
                {
                    var liveEffectInfo = this.LiveEffects[i].Info;
                    if (liveEffectInfo != null)
                    {
                        var pixelMapInfo = liveEffectInfo.EffectInfo;
                        if (pixelMapInfo != null)
                        {
                            foreach (var fixtureId in pixelMapInfo.EffectFixtureControls.Keys)
                            {
                                allFixturesInEffects.Add(fixtureId);
                            }
                        }
                    }
                }
                // LiveEffectsChanged is raised only after LiveEffects holds the new list, and
                // before the fixture controller is told, so handlers already see the updated list.
                this.OnLiveEffectsChanged();

                // Notify the FixtureController about the changes
                this.Fixtures.LiveEffectChanged(allFixturesInEffects);
            }
        }
        
        /// <summary>
        ///   Raised when the live info changes.
        /// </summary>
        public event EventHandler LiveEffectsChanged;

        /// <summary>
        ///   Raise the <see cref = "LiveEffectsChanged" /> event.
        /// </summary>
        protected void OnLiveEffectsChanged()
        {
            if (this.LiveEffectsChanged != null)
            {
                this.LiveEffectsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///   Create an effect info object
        /// </summary>
        /// <returns>A state info</returns>
        protected override StateInfo CreateInfoItem()
        {
            // Create effect info
            return new PixelMapEffectStateInfo();
        }

        /// <summary>
        ///   Update an info item
        /// </summary>
        /// <param name="id">The id of the effect</param>
        /// <param name="info">The info to update</param>
        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            try
            {
                var pixelMapEffectInfo = (PixelMapEffectStateInfo)info;

                // If the effect is missing here the info is left as it is. It is removed only when
                // the server reports the effect as not found, which covers an effect deleted
                // between this check and GetEffect.
                if (this.TitanPixelMapper.EffectExists(id))
                {
                    //// Get the pixelmaps effect info
                    var titanEffectInfo = this.TitanPixelMapper.GetEffect(id);

                    // The first fetch takes the server object as it is. Later fetches sync into
                    // the same instance, so anything holding a reference to EffectInfo sees the
                    // update.
                    if (pixelMapEffectInfo.EffectInfo == null)
                    {
                        pixelMapEffectInfo.EffectInfo = titanEffectInfo;
                    }
                    else
                    {
                        // Update the existing part (may contain user data)
                        pixelMapEffectInfo.EffectInfo.Effect.Sync(titanEffectInfo.Effect);
                    }

                    pixelMapEffectInfo.OnUpdated();
                }
            }
            catch (FaultException<TitanPixelMapEffectNotFoundException> e)
            {
                ExceptionManager.LogException(e, TraceEventType.Information);
                InfoItemDeleted(id);
                RemoveLiveEffect(id);
            }
            catch (CommunicationException ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        /// <summary>
        /// Remove live effect
        /// </summary>
        /// <param name="id">The effect id</param>
        private void RemoveLiveEffect(int id)
        {
            // Removes the first entry with this id only.
            var effect = this.LiveEffects.FirstOrDefault(x => x.TitanId == id);
            if (effect != null)
            {
                this.LiveEffects.Remove(effect);
            }
        }

        /// <summary>
        /// Gets the info state item for the handle
        /// </summary>
        /// <param name="handle">The pixelmap effect handle</param>
        /// <returns>Info state</returns>
        public StateInfo GetInfo(Handle handle)
        {
            // The handle must be a PixelMapEffectHandle; any other type makes the cast throw
            // InvalidCastException.
            return this.GetInfoItem(((PixelMapEffectHandle)handle).TitanId);
        }

        /// <summary>
        /// Register info client interested in updates to the handles info.
        /// </summary>
        /// <param name="client">The client to notify of changes.</param>
        /// <param name="handle">The pixelmap effect handle</param>
        public void RegisterInfoClient(object client, Handle handle)
        {
            this.RegisterInfoClient(client, ((PixelMapEffectHandle)handle).TitanId);
        }

        /// <summary>
        /// DeRegister a client from a handle
        /// </summary>
        /// <param name="client">The client to notify</param>
        /// <param name="handle">The pixelmap effect handle</param>
        public void DeRegisterInfoClient(object client, Handle handle)
        {
            this.DeRegisterInfoClient(client, ((PixelMapEffectHandle)handle).TitanId);
        }

        /// <summary>
        /// Gets the description of the handle
        /// </summary>
        /// <param name="handle">The pixelmap effect handle</param>
        /// <param name="shortDescription">If Short description</param>
        /// <returns>Handle description</returns>
        public string GetDescription(Handle handle, bool shortDescription)
        {
            return "Effect";
        }

        /// <summary>
        /// Delete the items that are represented by the handles provided
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="handles">List of handles</param>
        public void Delete(AcwTransactionToken token, IEnumerable<Handle> handles)
        {
            foreach (var handle in handles)
            {
                // Animation and element handles are assignable to PixelMapHandleBase, so the most
                // derived types must be tested first; otherwise the base branch would catch them
                // as layers.
                if (handle is PixelMapAnimationHandle)
                {
                    PixelMapAnimationHandle animationHandle = handle as PixelMapAnimationHandle;
                    // The local handle is released before the server delete, so the handle is gone
                    // from HandleIdMap even if the server call then throws.
                    this.DeleteAnimationHandle(token, animationHandle.AnimationId);
                    this.TitanPixelMapper.DeleteAnimation(token, Programmer.CurrentProgrammerIds, animationHandle.EffectId, animationHandle.LayerId, animationHandle.ElementId, animationHandle.AnimationId);
                }
                else if (handle is PixelMapElementHandle)
                {
                    PixelMapElementHandle elementHandle = handle as PixelMapElementHandle;
                    // This overload looks the element up in the cached effect info, so that info
                    // must already be loaded and the layer and element must exist in it. Releasing
                    // the element also releases the handles of all its animations.
                    this.DeleteElementHandle(token, elementHandle.EffectId, elementHandle.LayerId, elementHandle.ElementId);
                    this.TitanPixelMapper.DeleteElement(token, Programmer.CurrentProgrammerIds, elementHandle.EffectId, elementHandle.LayerId, elementHandle.ElementId);
                }
                else if (handle is PixelMapHandleBase)
                {
                    PixelMapHandleBase layerHandle = handle as PixelMapHandleBase;
                    // For a layer handle only the layer's elements are deleted, each on the server
                    // too. The layer itself and its handle stay.
                    this.DeleteAllElementsInLayer(token, layerHandle.EffectId, layerHandle.LayerId);
                }
            }
        }

        /// <summary>
        /// Copy the source handles to the specified destination
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="srcHandles">List of source handles</param>
        /// <param name="destGroup">Destination group</param>
        /// <param name="destPage">Destination page</param>
        /// <param name="copyLegend">If true copy legend too</param>
        public void Copy(AcwTransactionToken token, IEnumerable<HandleAndDestinationIndex> srcHandles, string destGroup, int destPage, bool copyLegend)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Move the source handle to the specified destination
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="srcHandle">The source handle</param>
        /// <param name="destGroup">Destination group</param>
        /// <param name="destPage">Destination page</param>
        /// <param name="destIndex">Destination index</param>
        /// <param name="swapIfRequired">If true swap occupied index</param>
        public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Link the handle to the specified destination
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="srcHandle">The source handles</param>
        /// <param name="destGroup">Destination group</param>
        /// <param name="destPage">Destination page</param>
        /// <param name="destIndex">Destination index</param>
        public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// If the group specified is allowed for this pixelmap handle
        /// </summary>
        /// <param name="handle">The pixelmap effect handle</param>
        /// <param name="group">The group to test</param>
        /// <returns>True is allowed</returns>
        public bool IsAllowedGroup(Handle handle, string group)
        {
            // Only the "Unassigned" group is accepted.
            return group == "Unassigned";
        }

        /// <summary>
        /// Set the notes on the handle
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="handle">The pixelmap effect handle</param>
        /// <param name="newNotes">The new notes to use</param>
        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
        }

        /// <summary>
        /// Gets the notes from the handle
        /// </summary>
        /// <param name="handle">The pixelmap effect handle</param>
        /// <returns>The notes for this handle</returns>
        public string GetNotes(Handle handle)
        {
            return string.Empty;
        }

        /// <summary>
        /// Set the legend on the handle
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="handle">The pixelmap effect handle</param>
        /// <param name="newLegend">The new legend to use</param>
        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the legend from the handle
        /// </summary>
        /// <param name="handle">The pixelmap effect handle</param>
        /// <returns>The legend for this handle</returns>
        public string GetLegend(Handle handle)
        {
            return string.Empty;
        }

        /// <summary>
        /// Assign the supplied icon id to the handle
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="handle">The pixelmap effect handle</param>
        /// <param name="iconId">The new icon Id to use</param>
        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the icon directly from the handle.
        /// </summary>
        /// <param name="handle">The pixelmap effect handle</param>
        /// <returns>Icon for this action</returns>
        public int GetIconId(Handle handle)
        {
            return 0;
        }

        /// <summary>
        /// Set the halo on the handle
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="handle">The pixelmap effect handle</param>
        /// <param name="newHalo">The new halo to use</param>
        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
        }

        /// <summary>
        /// Gets the halo that this handle provides when the user is in the Handle Root level. The halo is typically only relevent to a handle when it is at the top level of the indicated View. (Information is available when the device is in Structure mode
        /// </summary>
        /// <param name="handle">The pixelmap effect handle</param>
        /// <param name="haloView">View halo to view</param>
        /// <returns>Halo colour of handle</returns>
        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            return AcwColour.Empty;
        }

        /// <summary>
        /// Gets the user number for this handle
        /// </summary>
        /// <param name="handle">The pixelmap effect handle</param>
        /// <returns>user number of handle</returns>
        public AcwUserNumber GetUserNumber(Handle handle)
        {
            return AcwUserNumber.Empty;
        }

        /// <summary>
        /// Determine if the directed userNumber is free for use in the hardware
        /// </summary>
        /// <param name="handle">The pixelmap effect handle</param>
        /// <param name="userNumber">User number when test</param>
        /// <returns>True if user number is free</returns>
        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the next free user number for this hardware, provided the current numbers are available
        /// </summary>
        /// <param name="handle">The pixelmap effect handle</param>
        /// <param name="start">Start user number to check</param>
        /// <returns>Next free user number</returns>
        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets a value indicating whether Can set user number.
        /// </summary>
        public bool CanSetUserNumber
        {
            get { return false; }
        }

        /// <summary>
        /// User defined the next possible number for this handle. Only add if the number provided is available
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="handle">The pixelmap effect handle</param>
        /// <param name="userNumber">Number to use</param>
        public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sets multiple user numbers. The provided handles must not be part of a contiguous object to be valid Theidx must corrospond to the providedhandles, even if a function cannot provide all the values provided
        /// </summary>
        /// <param name="token">Transaction token</param>
        /// <param name="handles">The effect handles</param>
        /// <param name="idToUserNumber">Dictionary of id to user number</param>
        public void SetUserNumbers(AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the mapping of handle to usernumber
        /// </summary>
        /// <param name="handles">The pixelmap effect handles</param>
        /// <returns>Dictionary of id to user number</returns>
        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the mapping string to be used for sequential commands (eg "Rename Gel 1")
        /// </summary>
        /// <param name="handles">The pixelmap effect handles</param>
        /// <param name="handlesToIgnore">Handles to ignore</param>
        /// <param name="start">Start user number to sequence</param>
        /// <param name="first">The first flag</param>
        /// <returns>Dictionary of id to user number</returns>
        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the handles for the functions. Optionally include unassigned handles, returns Empty, if called with Handle, meaning all the Function handles if no type is supplied or if Type is HandleFunction wil only return user functions. Otherwise will return the description of the handle requested
        /// </summary>
        /// <param name="handleType">Type of the handle</param>
        /// <param name="includeUnassignedHandles">Include unassigned handles</param>
        /// <returns>List of all handles</returns>
        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            // handleType is not used; the only filter is the group.
            return this.TitanIdMap.AllHandles.Where(h => includeUnassignedHandles || h.Group != "Unassigned").Cast<Handle>();
        }

        /// <summary>
        /// Get a handle from a useNumber (of the provided Type) in the current assignment
        /// </summary>
        /// <param name="userNumber">The user number</param>
        /// <returns>Handle with the specified usernumber</returns>
        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the handle object from it's id, cross referencing if necessary
        /// </summary>
        /// <param name="id">Titan Id</param>
        /// <returns>Handle object from Id</returns>
        public Handle GetHandleFromId(int id)
        {
            PixelMapEffectHandle h;
            // On a miss h stays null, so null is returned. Unlike GetHandle, this never creates a
            // handle.
            this.TitanIdMap.TryGetValue(id, out h);
            return h;
        }

        /// <summary>
        /// Unassign handles of the type that this controller controls from the provided Titan Ids
        /// </summary>
        /// <param name="titanIds">List of titan Ids</param>
        /// <param name="unassigned">Unassigned</param>
        /// <returns>List of handles</returns>
        public IEnumerable<Handle> QuickAssignHandlesFromTitanIds(List<int> titanIds, bool unassigned)
        {
            return Enumerable.Empty<Handle>();
        }

        /// <summary>
        /// Gets the Pixelmap handle for the specified id.
        /// </summary>
        /// <param name="effectId">The effect id.</param>
        /// <returns>The Pixelmap handle.</returns>
        public PixelMapEffectHandle GetHandle(int effectId)
        {
            PixelMapEffectHandle effectHandle = null;

            // A handle is created only when the id is unmapped and the server still has the
            // effect; otherwise null is returned.
            if (!this.TitanIdMap.TryGetValue(effectId, out effectHandle) && this.TitanPixelMapper.EffectExists(effectId))
            {
                effectHandle = new PixelMapEffectHandle(effectId);
                this.Handles.ClaimUnassignedHandle(effectHandle);
            }

            return effectHandle;
        }

        /// <summary>
        /// Queues the refresh through the base class instead of running it on the caller's thread.
        /// </summary>
        internal void UpdateEffectInfoAsync(int effectId)
        {
            UpdateInfoItemAsync(effectId);
        }

        /// <summary>
        ///   Gets a value indicating whether Poll required.
        /// </summary>
        protected override bool PollRequired
        {
            // Always true, so the poll timer started in the constructor keeps calling
            // PollUpdateInfoItem.
            get { return true; }
        }

        /// <summary>
        /// Update the preview output for specific info item
        /// </summary>
        /// <param name="id">Id of info item to poll</param>
        protected override void PollUpdateInfoItem(int id)
        {
            StateInfo info;
            // Only effects that already have an info item are polled; a preview is never created
            // for an unknown id.
            if (this.TryGetInfoItem(id, out info))
            {
                try
                {
                    var pixelMapEffectInfo = (PixelMapEffectStateInfo)info;
                    var pixelMapper = this.TitanPixelMapper;

                    if (pixelMapper != null && pixelMapper.EffectExists(id))
                    {
                        // The preview is replaced as a whole on each poll, then listeners are
                        // told.
                        pixelMapEffectInfo.Preview = pixelMapper.GetEffectOutput(id);
                        pixelMapEffectInfo.OnPreviewUpdated();
                    }
                }
                catch (FaultException<TitanPixelMapEffectNotFoundException> e)
                {
                    ExceptionManager.LogException(e, TraceEventType.Information);
                    InfoItemDeleted(id);
                }
                catch (CommunicationException ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Warning);
                }
            }
        }

        /// <summary>
        /// Reorder an effect layer
        /// </summary>
        /// <param name="programmerIds">The programmer ids</param>
        /// <param name="effectId">The effect id</param>
        /// <param name="layerId">The layer id</param>
        /// <param name="moveUpOrder">Flag for up or down movement</param>
        /// <param name="token">The transaction token</param>
        public void ReorderEffectLayer(AcwProgrammerIdPair programmerIds, int effectId, int layerId, bool moveUpOrder, AcwTransactionToken token)
        {
            // Passed straight to the server; moveUpOrder chooses the direction.
            this.TitanPixelMapper.ReorderEffectLayer(token, programmerIds, effectId, layerId, moveUpOrder);
        }

        /// <summary>
        /// Get a pixel map layer handle
        /// </summary>
        /// <param name="effectId">The effect id</param>
        /// <param name="layerId">The layer id</param>
        /// <returns>An instance of PixelMapHandleBase, or null</returns>
        public PixelMapHandleBase GetHandle(int effectId, int layerId)
        {
            PixelMapHandleBase handle = null;

            // Layer, element and animation ids share one key space in HandleIdMap. A key already
            // present returns whatever handle is stored under it, whatever its kind. Only the
            // effect is checked on the server; the layer id is not.
            if (!this.HandleIdMap.TryGetValue(layerId, out handle) && this.TitanPixelMapper.EffectExists(effectId))
            {
                handle = new PixelMapHandleBase(effectId, layerId);
                this.Handles.ClaimUnassignedHandle(handle);
                this.HandleIdMap.Add(layerId, handle);
            }

            return handle;
        }

        /// <summary>
        /// Get a pixel map element handle
        /// </summary>
        /// <param name="effectId">The effect id</param>
        /// <param name="layerId">The layer id</param>
        /// <param name="elementId">The element id</param>
        /// <returns>An instance of PixelMapHandleBase, or null</returns>
        public PixelMapHandleBase GetHandle(int effectId, int layerId, int elementId)
        {
            PixelMapHandleBase handle = null;

            // Same lookup as for layers, keyed by element id. A new handle is created only when
            // the id is not mapped yet and the effect exists.
            if (!this.HandleIdMap.TryGetValue(elementId, out handle) && this.TitanPixelMapper.EffectExists(effectId))
            {
                handle = new PixelMapElementHandle(effectId, layerId, elementId);
                this.Handles.ClaimUnassignedHandle(handle);
                this.HandleIdMap.Add(elementId, handle);
            }

            return handle;
        }

        /// <summary>
        /// Get a pixel map animation handle
        /// </summary>
        /// <param name="effectId">The effect id</param>
        /// <param name="layerId">The layer id</param>
        /// <param name="elementId">The element id</param>
        /// <param name="animationId">The animation id</param>
        /// <returns>An instance of PixelMapHandleBase, or null</returns>
        public PixelMapHandleBase GetHandle(int effectId, int layerId, int elementId, int animationId)
        {
            PixelMapHandleBase handle = null;

            // Same lookup keyed by animation id. Null is returned when the id is unmapped and the
            // effect no longer exists on the server.
            if (!this.HandleIdMap.TryGetValue(animationId, out handle) && this.TitanPixelMapper.EffectExists(effectId))
            {
                handle = new PixelMapAnimationHandle(effectId, layerId, elementId, animationId);
                this.Handles.ClaimUnassignedHandle(handle);
                this.HandleIdMap.Add(animationId, handle);
            }

            return handle;
        }

        /// <summary>
        /// Delete handles from an effect
        /// </summary>
        /// <param name="token">Transation token</param>
        /// <param name="effectId">Effect id to remove handles from</param>
        public void DeleteEffectHandles(AcwTransactionToken token, int effectId)
        {
            PixelMapEffectHandle handle = GetHandle(effectId);
            // Requires the effect's info to be loaded. Layer, element and animation handles are
            // released; the effect handle itself is not, and nothing is deleted on the server.
            foreach (var layer in handle.Info.EffectInfo.Effect.Layers)
            {
                PixelMapHandleBase layerHandle = null;
                if (this.HandleIdMap.TryGetValue(layer.Id, out layerHandle))
                {
                    this.Handles.ReleaseHandle(token, layerHandle);
                    this.HandleIdMap.Remove(layer.Id);
                }
                
                foreach (var element in layer.Elements)
                {
                    this.DeleteElementHandle(token, element);
                }
            }
        }

        /// <summary>
        /// Delete all the element handles from the layer
        /// </summary>
        /// <param name="token">Transation token</param>
        /// <param name="effectId">Effect id to remove handles from</param>
        /// <param name="layerId">Layer id to remove</param>
        private void DeleteAllElementsInLayer(AcwTransactionToken token, int effectId, int layerId)
        {
            // If the layer is not in the cached info, nothing is deleted.
            var layer = GetHandle(effectId).Info.EffectInfo.Effect.Layers.FirstOrDefault(l => l.Id == layerId);
            if (layer != null)
            {
                foreach (var element in layer.Elements)
                {
                    this.DeleteElementHandle(token, element);
                    // Each element's handles are released before its server delete, in the same
                    // order as a single element delete.
                    this.TitanPixelMapper.DeleteElement(token, Programmer.CurrentProgrammerIds, effectId, layerId, element.Id);
                }
            }
        }

        /// <summary>
        /// Delete handles from a layer element
        /// </summary>
        /// <param name="token">Transation token</param>
        /// <param name="effectId">Effect id to remove handles from</param>
        /// <param name="layerId">Layer id to remove</param>
        /// <param name="elementId">Element id to remove</param>
        public void DeleteElementHandle(AcwTransactionToken token, int effectId, int layerId, int elementId)
        {
            // Both the layer and the element must exist in the cached info for this lookup to
            // succeed.
            ElementInfo element = GetHandle(effectId).Info.EffectInfo.Effect.Layers.FirstOrDefault(c => c.Id == layerId).Elements.FirstOrDefault(c => c.Id == elementId);
            DeleteElementHandle(token, element);
        }

        /// <summary>
        /// Delete handles from a layer element
        /// </summary>
        /// <param name="token">Transation token</param>
        /// <param name="element">Element to remove handles from</param>
        public void DeleteElementHandle(AcwTransactionToken token, ElementInfo element)
        {
            PixelMapHandleBase elementHandle = null;
            // The element's handle is released first if mapped; its animations are released even
            // when the element had no handle.
            if (this.HandleIdMap.TryGetValue(element.Id, out elementHandle))
            {
                this.Handles.ReleaseHandle(token, elementHandle);
                this.HandleIdMap.Remove(element.Id);
            }

            foreach (var animation in element.Animations)
            {
                this.DeleteAnimationHandle(token, animation.Id);
            }
        }

        /// <summary>
        /// Delete handle fro an animation
        /// </summary>
        /// <param name="token">Transation token</param>
        /// <param name="animationId">Animation id to remove handles from</param>
        public void DeleteAnimationHandle(AcwTransactionToken token, int animationId)
        {
            PixelMapHandleBase animationHandle = null;
            if (this.HandleIdMap.TryGetValue(animationId, out animationHandle))
            {
                this.Handles.ReleaseHandle(token, animationHandle);
                this.HandleIdMap.Remove(animationId);
            }
        }

        /// <summary>
        /// Gets or sets the handle id map
        /// </summary>
        private Dictionary<int, PixelMapHandleBase> HandleIdMap
        {
            get
            {
                return this.handleIdMap;
            }

            set
            {
                this.handleIdMap = value;
            }
        }

        /// <summary>
        /// Copy or movie a layer element animation
        /// </summary>
        /// <param name="programmerIds">The programmer ids</param>
        /// <param name="sourceHandle">The source pixelmap effect handle</param>
        /// <param name="destinationHandle">The destination pixelmap effect handle</param>
        /// <param name="move">If true move, if false copy</param>
        /// <param name="token">The transaction token</param>
        public void CopyMoveLayerElementAnimation(AcwProgrammerIdPair programmerIds, Handle sourceHandle, Handle destinationHandle, bool move, AcwTransactionToken token)
        {
            // Sources are tested from most derived to base for the same reason as in Delete.
            if (sourceHandle is PixelMapAnimationHandle)
            {
                PixelMapAnimationHandle source = sourceHandle as PixelMapAnimationHandle;

                if (destinationHandle is PixelMapElementHandle || destinationHandle is PixelMapAnimationHandle)
                {
                    PixelMapElementHandle destination = destinationHandle as PixelMapElementHandle;
                    // An animation dropped on an element or animation goes into that destination's
                    // element.
                    this.TitanPixelMapper.CopyMoveAnimation(token, programmerIds, destination.EffectId, destination.LayerId, destination.ElementId, source.EffectId, source.LayerId, source.ElementId, source.AnimationId, move);
                }
                else if (destinationHandle is PixelMapHandleBase)
                {
                    PixelMapHandleBase destination = destinationHandle as PixelMapHandleBase;
                    // An animation dropped on a layer passes 0 as the element id, since a layer
                    // handle carries none.
                    this.TitanPixelMapper.CopyMoveAnimation(token, programmerIds, destination.EffectId, destination.LayerId, 0, source.EffectId, source.LayerId, source.ElementId, source.AnimationId, move);
                }
            }
            else if (sourceHandle is PixelMapElementHandle)
            {
                PixelMapElementHandle source = sourceHandle as PixelMapElementHandle;

                // Element and animation handles are also PixelMapHandleBase, so any of the three
                // is accepted; the element goes into the destination's layer.
                if (destinationHandle is PixelMapHandleBase || destinationHandle is PixelMapElementHandle || destinationHandle is PixelMapAnimationHandle)
                {
                    PixelMapHandleBase destination = destinationHandle as PixelMapHandleBase;
                    this.TitanPixelMapper.CopyMoveElement(token, programmerIds, destination.EffectId, destination.LayerId, source.EffectId, source.LayerId, source.ElementId, move);
                }
            }
            else if (sourceHandle is PixelMapHandleBase)
            {
                PixelMapHandleBase source = sourceHandle as PixelMapHandleBase;

                if (destinationHandle is PixelMapHandleBase || destinationHandle is PixelMapElementHandle || destinationHandle is PixelMapAnimationHandle)
                {
                    PixelMapHandleBase destination = destinationHandle as PixelMapHandleBase;
                    // A layer is copied or moved relative to the destination's layer within the
                    // destination's effect.
                    this.TitanPixelMapper.CopyMoveLayer(token, programmerIds, destination.EffectId, destination.LayerId, source.EffectId, source.LayerId, move);
                }
            }
        }

        #region //// Titan Event Handlers ////

        /// <summary>
        /// Event handler for effect level pixelmapper event notifications
        /// </summary>
        /// <param name="id">The pixelmapper id relating to this notification</param>
        /// <param name="eventData">The AcwEventData which may contain additional useful information</param>
        public void OnEvent(PixelMapperEvents id, AcwEventData eventData)
        {
        }

        /// <summary>
        /// Event handler for live pixelmapper event notifications
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The arguments pixelmapper event notification</param>
        public void OnLiveStateChanged(object sender, PixelMapperLiveStateChangedEventArgs e)
        {
            try
            {
                var infos = e.EffectInfo;

                // Only these lifecycle types refresh the live list. Every notification, whatever
                // its type, is still forwarded below.
                if (infos.Items.Any(i =>
                    i.Type == PixelMapperLifecycleEvents.PixelMapperLifecyclePostRender
                    || i.Type == PixelMapperLifecycleEvents.PixelMapperLifecycleLiveEffect
                    || i.Type == PixelMapperLifecycleEvents.PixelMapperLifecycleNotLive
                    || i.Type == PixelMapperLifecycleEvents.PixelMapperLifecycleUpdateEffect
                    || i.Type == PixelMapperLifecycleEvents.PixelMapperLifecyclePreLoadEffect))
                {
                    // One or more effects have changed Live status;
                    // refresh our list.
                    this.UpdateLiveEffects();
                }

                // Forwarded after any live list refresh, so subscribers see the updated
                // LiveEffects.
                this.OnEffectNotification(infos);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Critical);
            }
        }

        /// <summary>
        /// Event handler for structure pixelmapper event notifications
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The arguments pixelmapper event notification</param>
        public void OnStructureChanged(object sender, PixelMapperStructureChangedEventArgs e)
        {
            try
            {
                foreach (var item in e.EffectInfo.Items)
                {
                    // Structure changes only queue an asynchronous info refresh per effect id; the
                    // live list is not refreshed here.
                    this.UpdateEffectInfoAsync(item.Id);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Critical);
            }
        }

        /// <summary>
        ///   Raised when the PixelMap state changes.
        /// </summary>
        public event EventHandler<EventArgs<AcwEventDataCollection<PixelMapLifecycleEventData>>> EffectNotification;

        /// <summary>
        ///   Raise the <see cref = "EffectNotification" /> event.
        /// </summary>
        private void OnEffectNotification(AcwEventDataCollection<PixelMapLifecycleEventData> effectInfo)
        {
            if (this.EffectNotification != null)
            {
                this.EffectNotification(this, new EventArgs<AcwEventDataCollection<PixelMapLifecycleEventData>>(effectInfo));
            }
        }

        #endregion //// Titan Event Handlers ////

        /// <summary>
        /// Sync the controllers handles with the Titan server
        /// </summary>
        /// <param name="handleType">The handle type to sync</param>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
        }

        /// <summary>
        /// Get the fixture controls in effect
        /// </summary>
        /// <param name="effectId">The pixelmap effect id</param>
        public Dictionary<int, List<int>> GetEffectFixtureControls(int effectId)
        {
            // Fetched from the server on each call; nothing is cached.
            return this.TitanPixelMapper.GetEffectFixtureControls(effectId);
        }

        /// <summary>
        /// Determine if specified fixture control is running a live pixelmap
        /// </summary>
        /// <param name="fixtureId">The fixture id</param>
        /// <param name="controlId">The control id</param>
        public bool IsFixtureControlRunningLiveEffect(int fixtureId, int controlId)
        {
            List<int> controlIds = null;
            foreach (var effect in this.LiveEffects)
            {
                // Effects whose info or EffectInfo is not loaded yet are skipped. The search stops at
                // the first effect that drives this fixture control.
                if (effect.Info != null && effect.Info.EffectInfo != null && effect.Info.EffectInfo.EffectFixtureControls.TryGetValue(fixtureId, out controlIds) && controlIds.Contains(controlId))
                {
                    return true;
                }
            }

            return false;
        }

        public Handle MutateHandle(AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            throw new NotImplementedException();
        }
    }
}
