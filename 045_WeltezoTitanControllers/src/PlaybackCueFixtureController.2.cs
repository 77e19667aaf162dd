using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Fixtures.Events;
using Weltezo.Acw.Titan.Playbacks.Events;
using Weltezo.Acw.Events;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Controller class for operations on playback cue fixtures.  
    /// Playback cue fixture is a combination of a cue id and a fixture id (like intensity) so that override controls can be supported.
    /// </summary>
    public class PlaybackCueFixtureController : InfoController<PlaybackCueFixtureKey>,
                                         ITitanController, IHandleFunctionProvider
    {
        private readonly object handlesLock = new object();
        private PlaybackCueControlController cueControlController = null;
        private FixtureController fixtureController;
        private PaletteController paletteController;
        private HandleController handleController = null;
        private ITitanSession session = null;
        private TitanClientAdaptor<IPlaybackEvents, INotifyPlaybackEventsEvents> titanPlaybackEventsClient = null;
        private TitanClientAdaptor<ICueLibrary, INullInterface> titanCueLibraryClient = null;

        /// <summary>
        /// Map of handles.  Could change to dictionary type keyed on the data itself
        /// </summary>
        private IdToHandleMap<PlaybackCueFixtureKey, PlaybackCueFixtureHandle> handleMap = null;
        bool disposed = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public PlaybackCueFixtureController()
            : this(true)
        {
        }

        /// <summary>
        /// Constructor that passes details of whether to start info thread onto the parent controller
        /// </summary>
        /// <param name="startInfoThread">Whether to start the info thread</param>
        public PlaybackCueFixtureController(bool startInfoThread)
            : base(startInfoThread)
        {
            // The child is created before any property can be set, because the Fixtures, Palettes,
            // Handles and Session setters all forward to it.
            cueControlController = new PlaybackCueControlController();
            this.AddChildController(cueControlController);
        }

        /// <summary>
        /// Associated fixture controller
        /// </summary>
        public FixtureController Fixtures
        {
            get { return fixtureController; }
            set {
                // The value is forwarded to the child only when it changes.
                if (fixtureController != value)
                {
                    fixtureController = value;
                    cueControlController.Fixtures = value;
                }
            }
        }

        /// <summary>
        /// Associated palette controller
        /// </summary>
        public PaletteController Palettes
        {
            get { return paletteController; }
            set
            {
                // The value is forwarded to the child only when it changes.
                if (paletteController != value)
                {
                    paletteController = value;
                    cueControlController.Palettes = value;
                }
            }
        }

        /// <summary>
        /// The handle controller
        /// </summary>
        public HandleController Handles
        {
            get { return handleController; }
            set
            {
                if (handleController != value)
                {
                    // The handle controller can be set only once. A second, different non-null
                    // value throws, while assigning the same instance again does nothing.
                    if (handleController != null) 
                    {
                        throw new NotImplementedException("Changing handle controller not supported");
                    }
                    // handleController must be assigned before the IdToHandleMap is built from it.
                    // The map then replaces any earlier one, and the HandleMap setter disposes
                    // that earlier one.
                    handleController = value;
                    // Registering for typeof(PlaybackCueFixtureHandle) makes this controller the
                    // handler for that handle type, which is why the IHandleFunctionProvider
                    // members below cast their Handle argument.
                    handleController.RegisterHandleActionsController(typeof(PlaybackCueFixtureHandle), this);
                    this.HandleMap = new IdToHandleMap<PlaybackCueFixtureKey, PlaybackCueFixtureHandle>(handleController);
                    cueControlController.Handles = value;
                }
            }
        }

       
        /// <summary>
        /// Override of base to register this object for Titan callbacks.
        /// </summary>
        public override void RegisterInterfaces()
        {
            // none yet
        }

        /// <summary>
        /// Override of base to refresh any properties received from Titan.
        /// </summary>
        protected override void RefreshProperties()
        {
            //none yet
        }

        /// <summary>
        /// the child controller of cue controls
        /// </summary>
        public PlaybackCueControlController CueControlController
        {
            get { return this.cueControlController; }
        }

        /// <summary>
        /// State information caching
        /// </summary>
        /// <returns></returns>
        protected override StateInfo CreateInfoItem()
        {
            return new PlaybackCueFixtureStateInfo();
        }

        /// <summary>
        /// Initialise state info on client's first request
        /// </summary>
        /// <param name="id"></param>
        /// <param name="info"></param>
        protected override void InitialiseInfoItem(PlaybackCueFixtureKey id, StateInfo info)
        {
            base.InitialiseInfoItem(id, info);
            (info as PlaybackCueFixtureStateInfo).Order = this.CueLibrary.GetPlaybackCueFixtureOrder(0, id.CueId, id.FixtureId);
        }


        /// <summary>
        /// To be invoked from within my thread or via my thread marshaller
        /// </summary>
        /// <param name="id"></param>
        /// <param name="info"></param>
        protected override void UpdateInfoItemMarshalled(PlaybackCueFixtureKey id, StateInfo info)
        {
            PlaybackCueFixtureStateInfo fixtureItem = (info as PlaybackCueFixtureStateInfo);
            try
            {
                fixtureItem.CueId = id.CueId;
                fixtureItem.FixtureId = id.FixtureId;
                this.cueControlController.UpdateCueControls(fixtureItem);
            }
            catch (System.ServiceModel.FaultException<TitanNotFoundException> exception)
            {
                General.ExceptionHandling.ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Information);
                this.InfoItemDeleted(id);
            }
            catch (System.ServiceModel.CommunicationException comms)
            {
                General.ExceptionHandling.ExceptionManager.LogException(comms, System.Diagnostics.TraceEventType.Warning);
            }
        }


        /// <summary>
        /// XML node name
        /// </summary>
        public override string XmlNodeName
        {
            get { return "playbackCueFixtureController"; }
        }

        /// <summary>
        /// Session to titan
        /// </summary>
        public ITitanSession Session
        {
            get
            {
                return this.session;
            }

            set
            {
                // Handlers are removed from the old session before the new one is attached, so a
                // controller moved between sessions never receives events from both. Removal with
                // a new delegate works because delegates compare by target and method.
                if (session != null)
                {
                    this.session.Connected -= new EventHandler(OnSessionConnected);
                    this.session.Disconnected -= new EventHandler(OnSessionDisconnected);
                }

                this.session = value;

                if (session != null)
                {
                    this.session.Connected += new EventHandler(OnSessionConnected);
                    this.session.Disconnected += new EventHandler(OnSessionDisconnected);
                }

                // Every ITitanController child, including the cue control controller added in the
                // constructor, follows this session, even when it is set to null.
                foreach (Controller child in this.childControllers)
                {
                    if (child is ITitanController)
                    {
                        ((ITitanController)child).Session = value;
                    }
                }
            }
        }



        /// <summary>
        /// Titan playback events client
        /// </summary>
        protected TitanClientAdaptor<IPlaybackEvents, INotifyPlaybackEventsEvents> PlaybackEventsClient
        {
            get { return this.titanPlaybackEventsClient; }

            set
            {
                // Reassigning the same client is a no-op. A different one is detached before the
                // switch, so handlers are never attached twice.
                if (this.titanPlaybackEventsClient != value)
                {
                    if (this.titanPlaybackEventsClient != null)
                    {
                        // detach events
                        this.titanPlaybackEventsClient.CallbackEvents.PlaybackCueFixtureOrderChanged -= 
                            new EventHandler<PlaybackCueFixtureOrderChangedEventArgs>(OnPlaybackCueFixtureOrderChanged);
                        this.titanPlaybackEventsClient.CallbackEvents.PlaybackCueFixtureChanged -=
                            new EventHandler<PlaybackCueFixtureChangedEventArgs>(OnPlaybackCueFixtureChanged);
                    }

                    // switch
                    this.titanPlaybackEventsClient = value;

                    if (this.titanPlaybackEventsClient != null)
                    {
                        // attach events
                        this.titanPlaybackEventsClient.CallbackEvents.PlaybackCueFixtureOrderChanged +=
                            new EventHandler<PlaybackCueFixtureOrderChangedEventArgs>(OnPlaybackCueFixtureOrderChanged);
                        this.titanPlaybackEventsClient.CallbackEvents.PlaybackCueFixtureChanged +=
                            new EventHandler<PlaybackCueFixtureChangedEventArgs>(OnPlaybackCueFixtureChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Titan playback events basic interface
        /// </summary>
        public virtual IPlaybackEvents TitanPlaybackEvents
        {
            get
            {
                // This returns null while no playback events client is attached, for example after
                // a disconnect.
                if (this.PlaybackEventsClient != null)
                {
                    return this.PlaybackEventsClient.Client;
                }
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// Titan cue library client
        /// </summary>
        protected virtual ICueLibrary CueLibrary
        {
            get
            {
                if (this.titanCueLibraryClient != null)
                {
                    return this.titanCueLibraryClient.Client;
                }
                return null;
            }
        }



        /// <summary>
        /// Handler to signal to the controller that the session is (re)connected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            this.titanCueLibraryClient = this.Session.GetClient<ICueLibrary>();

            this.PlaybackEventsClient = this.Session.GetClient<IPlaybackEvents, INotifyPlaybackEventsEvents>(
                c => {
                    c.Subscribe(PlaybackEvents.AllPlaybackCueFixtureChanges, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId);
                    c.Subscribe(PlaybackEvents.AllPlaybackCueFixtureOrderChanges, new AcwAllowAllEventFilter(), this.Session.ClientId.ClientId);
                },
                c =>
                {
                    c.UnSubscribe(PlaybackEvents.AllPlaybackCueFixtureChanges, this.Session.ClientId.ClientId);
                    c.UnSubscribe(PlaybackEvents.AllPlaybackCueFixtureOrderChanges, this.Session.ClientId.ClientId);
                });
        }

        /// <summary>
        /// Handler to signal to the controller that the session is disconnected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            // Setting the property to null, rather than the field, detaches both Titan event
            // handlers. CueLibrary then returns null, so InitialiseInfoItem needs a connected
            // session.
            this.PlaybackEventsClient = null;
            this.titanCueLibraryClient = null;
        }


        /// <summary>
        /// Handler for Titan callback to inform us that the order of a cue fixture has changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnPlaybackCueFixtureOrderChanged(object sender, PlaybackCueFixtureOrderChangedEventArgs e)
        {
            // A callback with no info or no items is ignored. Order is written only to items
            // already cached, but the event is raised for every item, cached or not.
            if (e.PlaybackFixtureInfo != null && e.PlaybackFixtureInfo.Items != null)
            {
                PlaybackCueFixtureKey key;
                PlaybackCueFixtureStateInfo cueFixture;
                foreach (PlaybackCueFixtureEventData playbackCueFixture in e.PlaybackFixtureInfo.Items.Values)
                {
                    // update if we have info already in the info map
                    key = new PlaybackCueFixtureKey(playbackCueFixture.CueId, playbackCueFixture.FixtureId);
                    if (TryGetCueFixtureInfo(key, out cueFixture))
                    {
                        cueFixture.Order = playbackCueFixture.Order;
                        cueFixture.OnSelfUpdated();
                    }

                    // and always fire the event
                    RaisePlaybackCueFixtureOrderChanged(playbackCueFixture);
                }
            }
        }


        /// <summary>
        /// Handler for Titan callback to inform us that perhaps a new fixture has entered a cue fixture.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnPlaybackCueFixtureChanged(object sender, PlaybackCueFixtureChangedEventArgs e)
        {
            // A key is queued for update whether or not it is already cached, and nothing here
            // changes synchronously.
            if (e.PlaybackFixtureInfo != null && e.PlaybackFixtureInfo.Items != null)
            {
                PlaybackCueFixtureKey key;
                // refresh any we already know about for obvious reasons
                foreach (PlaybackCueFixtureEventData playbackCueFixture in e.PlaybackFixtureInfo.Items.Values)
                {
                    key = new PlaybackCueFixtureKey(playbackCueFixture.CueId, playbackCueFixture.FixtureId);
                    UpdateInfoItemAsync(key);
                }
            }
        }


        /// <summary>
        /// Event fired when the order of a fixture in a cue changes
        /// </summary>
        public event EventHandler<EventArgs<PlaybackCueFixtureEventData>> PlaybackCueFixtureOrderChanged;
        /// <summary>
        /// Raise the event representing the cue fixture order changed event from Titan
        /// </summary>
        private void RaisePlaybackCueFixtureOrderChanged(PlaybackCueFixtureEventData data)
        {
            // The event is raised on the thread that delivered the Titan callback.
            if (PlaybackCueFixtureOrderChanged != null)
            {
                PlaybackCueFixtureOrderChanged(this, new EventArgs<PlaybackCueFixtureEventData>(data));
            }
        }

        /// <summary>
        /// Return the data structure for a playback cue fixture.
        /// </summary>
        /// <param name="cueId"></param>
        /// <param name="fixtureId"></param>
        /// <returns></returns>
        public PlaybackCueFixtureStateInfo GetCueFixtureInfo(int cueId, int fixtureId)
        {
            return GetInfoItem(new PlaybackCueFixtureKey(cueId, fixtureId)) as PlaybackCueFixtureStateInfo;
        }

        /// <summary>
        /// Check we have the playback cue fixture request in our cache
        /// </summary>
        /// <param name="cueFixtureKey"></param>
        /// <param name="cueFixtureInfo"></param>
        /// <returns></returns>
        private bool TryGetCueFixtureInfo(PlaybackCueFixtureKey cueFixtureKey, out PlaybackCueFixtureStateInfo cueFixtureInfo)
        {
            StateInfo stateInfo = null;
            cueFixtureInfo = null;
            // A true result means the key is in the info map. The out value comes from an "as"
            // cast, so it is null if the stored item is not a PlaybackCueFixtureStateInfo.
            if (!this.TryGetInfoItem(cueFixtureKey, out stateInfo))
            {
                return false;
            }
            cueFixtureInfo = (stateInfo as PlaybackCueFixtureStateInfo);
            return true;
        }

        /// <summary>
        /// Remove all cache info for a cue fixture
        /// </summary>
        /// <param name="token"></param>
        /// <param name="cueStateInfo"></param>
        /// <param name="fixtureId"></param>
        private void RemoveCueFixtureInfo(AcwTransactionToken token, PlaybackCueStateInfo cueStateInfo, int fixtureId)
        {
            PlaybackCueFixtureStateInfo fixtureInfo = null;
            PlaybackCueFixtureKey key = new PlaybackCueFixtureKey(cueStateInfo.Cue.Id, fixtureId);
            
            // Nothing is released unless cached info exists for the pair. The handle is released
            // only if the cue also holds it in Fixtures.
            if(this.TryGetCueFixtureInfo(key, out fixtureInfo))
            {
                this.RemoveCueFixture(token, cueStateInfo, key);
            }
        }
        /// <summary>
        /// Remove all cache info for a cue fixture
        /// </summary>
        /// <param name="token"></param>
        /// <param name="cueStateInfo"></param>
        /// <param name="key"></param>
        private void RemoveCueFixture(AcwTransactionToken token, PlaybackCueStateInfo cueStateInfo, PlaybackCueFixtureKey key)
        {
            // remove handle  
            PlaybackCueFixtureHandle playbackCueFixtureHandle;
            // The handle is released before its entry is removed from the cue. The cached info
            // item is removed whether or not a handle entry existed.
            if (cueStateInfo.Fixtures.TryGetValue(key.FixtureId, out playbackCueFixtureHandle))
            {
                this.handleController.ReleaseHandle(token, playbackCueFixtureHandle);
                cueStateInfo.Fixtures.Remove(key.FixtureId);
            }

            // remove cue fixture cached info item
            this.RemoveInfoItem(key);
        }


        /// <summary>
        /// Remove all fixture handles for a given cue
        /// </summary>
        /// <param name="cueStateInfo"></param>
        public void RemoveCueFixtureInfo(PlaybackCueStateInfo cueStateInfo)
        {
            // The keys are copied because RemoveCueFixture removes entries from
            // cueStateInfo.Fixtures while this loop runs. One script token covers every removal in
            // this call.
            List<int> fixtureIds = cueStateInfo.Fixtures.Keys.ToList();
            int cueId = cueStateInfo.Cue.Id;
            AcwTransactionToken token = this.Session.CreateScriptToken("Remove fixtures");
            foreach(int fixtureId in fixtureIds)
            {
                RemoveCueFixture(token, cueStateInfo, new PlaybackCueFixtureKey(cueId, fixtureId));
            }

            // remove any cached info we may have for this cue that had not yet been put in the cue itself
            foreach (PlaybackCueFixtureKey key in infoMap.Keys.Where(k => k.CueId == cueId).ToList())
            {
                RemoveCueFixture(token, cueStateInfo, key);
            }

        }




        /// <summary>
        /// Update the fixtures on a given cue
        /// </summary>
        /// <param name="cueStateInfo"></param>
        /// <param name="oldFixtureIds"></param>
        public virtual void UpdateFixtures(PlaybackCueStateInfo cueStateInfo, List<int> oldFixtureIds)
        {
            int cueId = cueStateInfo.Cue.Id;
             
            List<int> newFixtureIds = cueStateInfo.Cue.FixturesInThisCue.Select(loc => loc.Id).ToList();

            AcwTransactionToken token;
            // A null oldFixtureIds skips the removal phase. Except yields distinct ids present
            // before but not now; for example, old [1, 2, 3] and new [2, 3, 4] removes only
            // fixture 1.
            if (oldFixtureIds != null)
            {
                token = this.Session.CreateScriptToken("Update: Remove fixtureIds");
                foreach (int id in oldFixtureIds.Except(newFixtureIds))
                {
                    this.RemoveCueFixtureInfo(token, cueStateInfo, id);
                    this.Handles.ReleaseHandle(token, this.GetPlaybackCueFixtureHandle(cueStateInfo.Id, id));
                    cueStateInfo.Fixtures.Remove(id);
                }
            }


            // Only fixtures that already have cached info get a new Order and a control refresh;
            // uncached fixtures get a handle but no info item here. Add throws ArgumentException
            // if FixturesInThisCue lists the same fixture id twice with cached info.
            Dictionary<int, PlaybackCueFixtureStateInfo> cueFixtureStateInfoCollection = new Dictionary<int, PlaybackCueFixtureStateInfo>();
            foreach (FixtureLocation fl in cueStateInfo.Cue.FixturesInThisCue)
            {
                // The indexer overwrites, so repeated calls for the same cue keep one handle entry
                // per fixture id.
                cueStateInfo.Fixtures[fl.Id] = GetPlaybackCueFixtureHandle(cueStateInfo.Id, fl.Id);
                
                PlaybackCueFixtureKey key = new PlaybackCueFixtureKey(cueStateInfo.Id, fl.Id);
                PlaybackCueFixtureStateInfo cueFixtureStateInfo;
                if (TryGetCueFixtureInfo(key, out cueFixtureStateInfo))
                {
                    cueFixtureStateInfo.Order = fl;
                    cueFixtureStateInfoCollection.Add(fl.Id, cueFixtureStateInfo);
                }
            }

            cueControlController.UpdateCueControlsAsync(cueFixtureStateInfoCollection);
        }

        /// <summary>
        /// Try to build the fixture info cache using cue contents
        /// </summary>
        /// <param name="cueStateInfo"></param>
        internal void CacheFixtureInfo(PlaybackCueStateInfo cueStateInfo)
        {
            int cueId = cueStateInfo.Cue.Id;

            List<int> newFixtureIds = cueStateInfo.Cue.FixturesInThisCue.Select(loc => loc.Id).ToList();

            Dictionary<int, PlaybackCueFixtureStateInfo> cueFixtureStateInfoCollection = new Dictionary<int, PlaybackCueFixtureStateInfo>();

            PlaybackCueFixtureKey key;
            PlaybackCueFixtureStateInfo cueFixtureStateInfo;
            foreach (FixtureLocation fl in cueStateInfo.Cue.FixturesInThisCue)
            {
                cueStateInfo.Fixtures[fl.Id] = GetPlaybackCueFixtureHandle(cueStateInfo.Id, fl.Id);

                // get cache state data if we have it
                key = new PlaybackCueFixtureKey(cueStateInfo.Id, fl.Id);
                // New info items are added to the cache before the next iteration. A fixture id
                // repeated in FixturesInThisCue is then found, and the dictionary Add below does
                // not see it twice. Existing items are left unchanged and are not refreshed.
                if (!TryGetCueFixtureInfo(key, out cueFixtureStateInfo))
                {
                    cueFixtureStateInfo = new PlaybackCueFixtureStateInfo() 
                    { 
                        CueId = cueStateInfo.Id,
                        FixtureId = fl.Id,
                        Order = fl
                    };
                    this.AddInfoItem(key, cueFixtureStateInfo);
                    cueFixtureStateInfoCollection.Add(fl.Id, cueFixtureStateInfo);
                }
            }

            // This runs synchronously, unlike UpdateFixtures. Only the items created in this call
            // are passed on.
            cueControlController.UpdateCueControls(cueFixtureStateInfoCollection);
        }

        /// <summary>
        /// Return a state information object associated with this type of handle.
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public StateInfo GetInfo(Handle handle)
        {
            // The direct cast throws InvalidCastException for any handle that is not a
            // PlaybackCueFixtureHandle. The same holds for the other handle casts below.
            PlaybackCueFixtureHandle playbackCueFixtureHandle = (PlaybackCueFixtureHandle)handle;
            return GetCueFixtureInfo(playbackCueFixtureHandle.CueId, playbackCueFixtureHandle.FixtureId);
        }

        /// <summary>
        /// Register this client to receive information about the given handle.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="handle"></param>
        public void RegisterInfoClient(object client, Handle handle)
        {
            // Not implemented
        }

        /// <summary>
        /// Deregister this client from receiving state information for the given handle.
        /// </summary>
        /// <param name="client"></param>
        /// <param name="handle"></param>
        public void DeRegisterInfoClient(object client, Handle handle)
        {
            // Not implemented
        }

        /// <summary>
        /// Return a (short) textual description of the given handle.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="shortDescription"></param>
        /// <returns></returns>
        public string GetDescription(Handle handle, bool shortDescription)
        {
            // Fixtures must be set before this is called. An unknown fixture gives an empty
            // description.
            FixtureHandle fixtureHandle = this.Fixtures.GetFixtureHandle(((PlaybackCueFixtureHandle)handle).FixtureId);
            return fixtureHandle == null ? string.Empty : fixtureHandle.GetDescription(shortDescription);
        }

        /// <summary>
        /// Delete the given handle.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="handle"></param>
        public void Delete(AcwTransactionToken token, Handle handle)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Copy the given handle, possibly with a new group to assign it to.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="srcHandle"></param>
        /// <param name="destGroup"></param>
        /// <param name="destPage"></param>
        /// <param name="destIndex"></param>
        /// <param name="copyLegend"></param>
        public void Copy(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool copyLegend)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Move the given handle, possibly with a new group to assign it to.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="srcHandle"></param>
        /// <param name="destGroup"></param>
        /// <param name="destPage"></param>
        /// <param name="destIndex"></param>
        /// <param name="swapIfRequired">Whether to (not) swap the destination if it already exists</param>
        public void Move(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex, bool swapIfRequired)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Link the given handle to a destination.  Not supported for playback cue fixtures.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="srcHandle"></param>
        /// <param name="destGroup"></param>
        /// <param name="destPage"></param>
        /// <param name="destIndex"></param>
        public void Link(AcwTransactionToken token, Handle srcHandle, string destGroup, int destPage, int destIndex)
        {
        }


        /// <summary>
        /// See if the given item is allowed to be an item in the given group (this is an extra snapshot specific
        /// function).
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="group"></param>
        /// <returns></returns>
        public bool IsAllowedGroup(Handle handle, string group)
        {
            // Only "Unassigned" is accepted, matching the way GetPlaybackCueFixtureHandle claims
            // new handles as unassigned.
            return group == "Unassigned";
        }

        /// <summary>
        /// Set the notes field for the given handle, which could be null.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="handle"></param>
        /// <param name="newNotes"></param>
        public void SetNotes(AcwTransactionToken token, Handle handle, string newNotes)
        {
        }

        /// <summary>
        /// Return the notes associated with this handle.
        /// </summary>
        /// <param name="handle"></param>
        /// <returns>Always an empty string</returns>
        public string GetNotes(Handle handle)
        {
            return String.Empty;
        }
        
        /// <summary>
        /// Set the legend on a handle
        /// </summary>
        /// <param name="token"></param>
        /// <param name="handle"></param>
        /// <param name="newLegend"></param>
        public void SetLegend(AcwTransactionToken token, Handle handle, string newLegend)
        {
            // Legend and icon belong to the underlying fixture, which the getters read from.
            throw new ObvolinExpertPanelException("Attempt to set legend on a Playback Cue Fixture Handle. Should set legend on the Fixture handle");
        }

        /// <summary>
        /// Return the legend associated with this handle.
        /// </summary>
        /// <param name="handle"></param>
        /// <returns>The fixture's legend, or an empty string</returns>
        public string GetLegend(Handle handle)
        {
            PlaybackCueFixtureHandle playbackCueFixtureHandle = (PlaybackCueFixtureHandle)handle;
            FixtureHandle fixture = Fixtures.GetFixtureHandle(playbackCueFixtureHandle.FixtureId);
            if (fixture != null)
                return fixture.Legend;
            return string.Empty;
        }

        /// <summary>
        /// Associate an icon with the given handle via the given id.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="handle"></param>
        /// <param name="iconId"></param>
        public void SetIconId(AcwTransactionToken token, Handle handle, int iconId)
        {
            throw new ObvolinExpertPanelException("Attempt to set icon on a Playback Cue Fixture Handle. Should set legend on the Fixture handle");
        }

        /// <summary>
        /// Return the identification number of the icon associated with this handle.
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public int GetIconId(Handle handle)
        {
            PlaybackCueFixtureHandle playbackCueFixtureHandle = (PlaybackCueFixtureHandle)handle;
            FixtureHandle fixture = Fixtures.GetFixtureHandle(playbackCueFixtureHandle.FixtureId);
            // Each link is checked, and 0 is returned when any is missing.
            if (fixture != null && fixture.Info != null && fixture.Info.FixtureInfo != null)
                return fixture.Info.FixtureInfo.IconId;
            return 0;
        }

        /// <summary>
        /// Set the halo colour
        /// </summary>
        /// <param name="token"></param>
        /// <param name="handle"></param>
        /// <param name="newHalo"></param>
        public void SetHalo(AcwTransactionToken token, Handle handle, AcwColour newHalo)
        {
            // do not support haloing
        }

        /// <summary>
        /// Returns the halo colour of this handle.  This may not be the actual colour of the object, e.g. if 
        /// presentation mode is overriding it.
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="haloView"></param>
        /// <returns></returns>
        public AcwColour GetHaloColour(Handle handle, HandleHaloView haloView)
        {
            return AcwColour.Empty;
        }

        /// <summary>
        /// Return the user number assoicated with this handle, or null if not available
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public AcwUserNumber GetUserNumber(Handle handle)
        {
            PlaybackCueFixtureHandle playbackCueFixtureHandle = (PlaybackCueFixtureHandle)handle;
            // The user number is the fixture's own, so the same number appears for that fixture in
            // every cue.
            return Fixtures.GetUserNumberFromFixtureId(playbackCueFixtureHandle.FixtureId);
        }

        /// <summary>
        /// Check to see if a user numberr is free in the current window.
        /// </summary>
        /// <param name="handle">The handle entity being tested</param>
        /// <param name="userNumber">The user number to check</param>
        /// <returns>True if the user number is not used anywhere else</returns>
        public bool IsUserNumberFree(Handle handle, AcwUserNumber userNumber)
        {
            throw new ObvolinExpertPanelException("Attempt to check free user number with Playback Cue Fixture Handle, " +
                "should use the Fixture handle");
        }

        /// <summary>
        /// Get the next free user number for the fixtures with the given start
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="start"></param>
        /// <returns>The next available user number</returns>
        public AcwUserNumber GetNextFreeUserNumber(Handle handle, AcwUserNumber start)
        {
            throw new ObvolinExpertPanelException("Attempt to get free user number with Playback Cue Fixture Handle, " +
                "should use the Fixture handle");
        }

        /// <summary>
        /// Can user numbers be set for this type?
        /// </summary>
        /// <returns></returns>
        public bool CanSetUserNumber { get { return false; } }

        /// <summary>
        /// Set the user number held by this handle
        /// </summary>
        /// <param name="token"></param>
        /// <param name="handle"></param>
        /// <param name="userNumber">Userid can be null</param>
        public void SetUserNumber(AcwTransactionToken token, Handle handle, AcwUserNumber userNumber)
        {
            throw new ObvolinExpertPanelException("Attempt to set free user number with Playback Cue Fixture Handle, " +
                "should use the Fixture handle");
        }

        /// <summary>
        /// Set the set a bunch of user numbers
        /// </summary>
        /// <param name="token"></param>
        /// <param name="handles"></param>
        /// <param name="idToUserNumber"></param>
        public void SetUserNumbers(Weltezo.Acw.Titan.AcwTransactionToken token, IEnumerable<Handle> handles, Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Get the mapping of ids to user numbers
        /// </summary>
        /// <param name="handles"></param>
        /// <returns></returns>
        public Dictionary<int, AcwUserNumber> GetUserNumberMapping(IEnumerable<Handle> handles)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Get the next sequence of user numbers
        /// </summary>
        /// <param name="handles"></param>
        /// <param name="handlesToIgnore"></param>
        /// <param name="start"></param>
        /// <param name="first"></param>
        /// <returns></returns>
        public Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(IEnumerable<Handle> handles, IEnumerable<Handle> handlesToIgnore, ref AcwUserNumber start, bool first)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Get all of the handles of a given type
        /// </summary>
        /// <param name="handleType"></param>
        /// <param name="includeUnassignedHandles"></param>
        /// <returns></returns>
        public IEnumerable<Handle> GetAllHandles(Type handleType, bool includeUnassignedHandles)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Get the handle with the given user number
        /// </summary>
        /// <param name="userNumber"></param>
        /// <returns></returns>
        public Handle GetHandleFromUserNumber(AcwUserNumber userNumber)
        {
            // A user number names a fixture, and one fixture can belong to many cues, so no single
            // handle matches.
            throw new ObvolinExpertPanelException("Attempt to get a Playback Cue Fixture Handle by user number. User number does not uniquely identify a playback cue fixture handle");
        }

        /// <summary>
        /// Return a handle with the given Titan ID.  Always returns null for this type.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Handle GetHandleFromId(int id)
        {
            // A single Titan id cannot name a cue and fixture pair, so this is always null.
            return null;
        }

        /// <summary>
        /// Gets or sets the handle map.
        /// </summary>
        /// <value>The handle map.</value>
        private IdToHandleMap<PlaybackCueFixtureKey, PlaybackCueFixtureHandle> HandleMap
        {
            get
            {
                return this.handleMap;
            }

            set
            {
                // The previous map is disposed before it is replaced, so each map is disposed at
                // most once by this setter.
                if (this.handleMap != null)
                {
                    this.handleMap.Dispose();
                }
                this.handleMap = value;
            }
        }

        /// <summary>
        /// Given the IDs of a cue fixture, gets the associated handle. If the handle
        /// is not found in the handle map, then a new such handle
        /// is created and claimed as unassigned
        /// </summary>
        /// <param name="cueId">The id of the cue to get the cue handle for.</param>
        /// <param name="fixtureId">The id of the fixture to get the fixture handle for.</param>
        /// <returns></returns>
        public PlaybackCueFixtureHandle GetPlaybackCueFixtureHandle(int cueId, int fixtureId)
        {
            PlaybackCueFixtureHandle handle;
            PlaybackCueFixtureKey key = new PlaybackCueFixtureKey(cueId, fixtureId);

            // The map lookup runs under handlesLock, but ClaimUnassignedHandle runs after the lock
            // is released. The map is built over handleController, and nothing here adds to it
            // directly.
            bool created = false;
            lock (this.handlesLock)
            {
                if (!this.HandleMap.TryGetValue(key, out handle))
                {
                    handle = new PlaybackCueFixtureHandle(cueId, fixtureId);
                    created = true;
                }
            }
            if (created)
            {
                this.handleController.ClaimUnassignedHandle(handle);
            }

            return handle;
        }

        /// <summary>
        /// Reset the controller and clear the handle map.
        /// </summary>
        public override void Reset()
        {
            // The base reset runs first, then the handle map is cleared under the same lock that
            // GetPlaybackCueFixtureHandle uses.
            base.Reset();

            lock (this.handlesLock)
            {
                this.HandleMap.Clear();
            }
        }
        /// <summary>
        /// Synchronise handles of the given type with Titan.  Nothing to do for playback cue fixtures.
        /// </summary>
        /// <param name="handleType"></param>
        public void SynchroniseHandlesWithTitan(Type handleType)
        {
        }

        /// <summary>
        /// Process a change of fixture controls reported by Titan and update any cached cue fixture info
        /// </summary>
        /// <param name="e"></param>
        public void ProcessControlChanged(ControlChangedEventArgs e)
        {
            if (e.FixtureControls != null && e.FixtureControls.Items != null)
            {
                PlaybackCueFixtureKey playbackCueFixtureKey;
                StateInfo info;
                
                foreach (KeyValuePair<object, FixtureControlData> pair in e.FixtureControls.Items)
                {
                    FixtureControlData control = pair.Value;
                    info = null;
                    // The key uses the cue reported on the control's playback, so only info cached
                    // for that cue and fixture pair is touched.
                    playbackCueFixtureKey = new PlaybackCueFixtureKey(control.Playback.CueId, control.FixtureId);
                    if (this.TryGetInfoItem(playbackCueFixtureKey, out info))
                    {
                        bool updated = false;
                        PlaybackCueFixtureStateInfo playbackCueFixtureInfo = info as PlaybackCueFixtureStateInfo;
                        PlaybackCueControlStateInfo playbackCueControlInfo;
                        // A control already in the cached map is updated in place. Otherwise the
                        // change may still concern an attribute value on the cue, so the fixture's
                        // whole control set is requested again.
                        if (playbackCueFixtureInfo.ControlMap.TryGetValue(control.ControlId, out playbackCueControlInfo))
                        {
                            updated = true;
                            UpdateCueFixtureControlData(playbackCueControlInfo, control);
                        }

                        // though it may not have been there, there's still a chance it'll have been a change
                        // to an attribute value on a cue, so just ask for an update
                        if (!updated)
                        {
                            // update all
                            Dictionary<int, PlaybackCueFixtureStateInfo> cueFixtureStateInfoCollection = new Dictionary<int, PlaybackCueFixtureStateInfo>();

                            PlaybackCueFixtureKey key = new PlaybackCueFixtureKey(control.Playback.CueId, control.FixtureId);
                            PlaybackCueFixtureStateInfo cueFixtureStateInfo;
                            if (TryGetCueFixtureInfo(key, out cueFixtureStateInfo))
                            {
                                cueFixtureStateInfoCollection.Add(control.FixtureId, cueFixtureStateInfo);
                            }

                            cueControlController.UpdateCueControls(cueFixtureStateInfoCollection);
                        }
                    }

                }
            }
        }

        internal void UpdateCueFixtureControlData(PlaybackCueControlStateInfo infoControl, FixtureControlData control)
        {
            if (infoControl != null)
            {
                // Exactly three levels are copied, so both Levels arrays must hold at least three
                // entries or this throws IndexOutOfRangeException.
                for (int i = 0; i < 3; ++i)
                {
                    infoControl.ControlInfo.Levels[i] = control.Levels[i];
                }
                infoControl.ControlInfo.ActivePlayback = control.Playback.PlaybackId;
                infoControl.ControlInfo.ActiveCue = control.Playback.CueId;

                // The update is signalled once, after the levels, playback and cue have all been
                // written.
                infoControl.OnUpdated();
            }
        }


        /// <summary>
        /// Dispose of resources
        /// </summary>
        /// <param name="disposing"></param>
        public override void Dispose(bool disposing)
        {
            // disposed is set in the finally block so that base.Dispose always runs, even if
            // disposing the handle map throws. A repeat call then skips the map.
            try
            {
                if (disposing && !disposed)
                {
                    // Assigning null goes through the HandleMap setter, which disposes the current
                    // map.
                    this.HandleMap = null;
                }
            }
            finally
            {
                this.disposed = true;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Mutate this handle to and return a new handle of the desired type.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="sourceHandle"></param>
        /// <param name="targetType"></param>
        /// <returns></returns>
        public Handle MutateHandle(Weltezo.Acw.Titan.AcwTransactionToken token, Handle sourceHandle, Type targetType)
        {
            throw new NotImplementedException();
        }
    }
}
