/*
 * Keeps a cache of PlaybackStateInfo items, keyed by playback id, in step with a remote playback
 * service reached through a session. When the session connects, the controller fetches
 * cue-library, live-playback and playback-event clients, subscribes to live-state changes and
 * starts polling; when the session disconnects, all three clients are dropped. Pushed live-state
 * events and polls are both queued by key on a below-normal-priority work queue, and both end in
 * UpdateInfoItemLivePlaybackInfo. That method stores the new state per output stream and raises
 * fader, activation and live-cue events. A full update reloads the playback from the cue library,
 * refreshes its cues and lets subclasses add their own data through FillInSpecificInfo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Weltezo.Acw;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Playbacks.Events;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;

namespace Weltezo.Titan.Controllers.Playbacks
{
    /// <summary>
    /// WCF does not marshal these callbacks onto the synchronization context of the thread that
    /// opened the channel; the handlers only queue their work.
    /// </summary>
    [System.ServiceModel.CallbackBehavior(UseSynchronizationContext = false)]
    public abstract class PlaybackInfoController : InfoController<int>, ITitanController, IDisposable
    {
        /// <summary>
        /// The work queue logs its unhandled exceptions through
        /// lowPriorityWorkQueue_UnhandledException and runs its work at BelowNormal thread
        /// priority.
        /// </summary>
        public PlaybackInfoController(PlaybackController playbackController, PlaybackCueController cueController)
            : base(true)
        {
            this.playbackController = playbackController;
            this.cueController = cueController;

            lowPriorityWorkQueue.UnhandledException += lowPriorityWorkQueue_UnhandledException;
            lowPriorityWorkQueue.Start(ThreadPriority.BelowNormal);

            // Stored once, so every UniqueInvoke call for a live state passes the same delegate
            // instance.
            ProcessLiveStateChangedDelegate = ProcessLiveStateChanged;
            playbackController.Handles.HandlesReset += Handles_HandlesReset;
        }

        /// <summary>
        /// Leaves both controllers null, the work queue created but not started, and
        /// ProcessLiveStateChangedDelegate null. It also subscribes to no handle reset event.
        /// </summary>
        public PlaybackInfoController() : base(false)
        {
        }

        protected PlaybackCueController cueController;

        protected PlaybackController playbackController;

        private delegate void ProcessLiveStateChangedHandler(LivePlaybackInformation liveInfo);

        private readonly ProcessLiveStateChangedHandler ProcessLiveStateChangedDelegate;

        #region Callback Interface Implementation - INotifyPlaybackEventsEvents Members

        /// <summary>
        /// Runs on the callback thread and only queues work: each live-info item is queued under
        /// its own Key, and the processing happens later on the work queue. Exceptions raised while
        /// queuing are logged, not rethrown.
        /// </summary>
        public void OnLiveStateChanged(object sender, LiveStateChangedEventArgs e)
        {
            AcwEventDataCollection<LivePlaybackInformation> liveInfoCol = e.LivePlaybackInfo;

            if (liveInfoCol == null || liveInfoCol.Items == null) return;

            try {
                foreach (LivePlaybackInformation liveInfo in liveInfoCol.Items) {
                    lowPriorityWorkQueue.UniqueInvoke(liveInfo.Key, ProcessLiveStateChangedDelegate, liveInfo);
                }
            }
            catch (Exception ex) {
				ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Only items already in the cache are updated. A live state for an id with no cached
        /// PlaybackStateInfo is dropped and does not create an item. Errors are logged as critical.
        /// </summary>
        private void ProcessLiveStateChanged(LivePlaybackInformation playbackState)
        {
            try {

                StateInfo info;
                if (TryGetInfoItem(playbackState.Id, out info) && info is PlaybackStateInfo) {
                    UpdateInfoItemLivePlaybackInfo(info as PlaybackStateInfo, playbackState);
                }
            }
            catch (Exception ex) {
				ExceptionManager.LogException(ex, TraceEventType.Critical);
            }
        }

        /// <summary>
        /// Throwing and then catching gives the wrapping ObvolinException, which names this
        /// controller, a stack trace before it is logged as critical.
        /// </summary>
        void lowPriorityWorkQueue_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try {
                throw new ObvolinException(string.Format("An error occurred in the {0} work queue.", ToString()), (Exception) e.ExceptionObject);
            }
            catch (Exception ex) {
                ExceptionManager.LogException(ex, TraceEventType.Critical);
            }
        }

        /// <summary>
        /// The remaining callback members do nothing; onSessionConnected subscribes only to
        /// LiveStateChanged.
        /// </summary>
        public void OnPlaybackChanged(AcwEventDataCollection<PlaybackEventData> playbackInfo)
        {
        }

        public void OnPlaybackTrackingUpdated(AcwEventDataCollection<PlaybackCueEventData> playbackCueInfo)
        {
        }

        public void OnPlaybackPaletteUpdated(AcwEventDataCollection<PlaybackCueEventData> paletteInfo)
        {
        }

        public void OnEvent(PlaybackEvents id, AcwEventData eventData)
        {
        }

        public void OnPlaybackCueFixtureChanged(AcwEventDataCollection<PlaybackCueFixtureEventData> playbackFixtureInfo)
        {
        }

        public void OnFirePlaybackCueMacros(AcwEventDataCollection<PlaybackCueMacroLinkEventData> macroLinks)
        {
        }

        #endregion //Callback Interface Implementation - INotifyPlaybackEventsEvents Members

        #region ITitanController Members

        ITitanSession session;

        /// <summary>
        /// The Connected and Disconnected handlers move from the old session to the new one, so
        /// only the current session drives this controller. The value is then passed to each child
        /// that is itself an ITitanController. Setting null detaches the handlers and passes null
        /// on to those children.
        /// </summary>
        public ITitanSession Session
        {
            get
            {
                return this.session;
            }
            set
            {
                if (session != null) {
                    session.Connected -= OnSessionConnected;
                    session.Disconnected -= OnSessionDisconnected;
                }

                this.session = value;

                if (session != null) {
                    session.Connected += OnSessionConnected;
                    session.Disconnected += OnSessionDisconnected;
                }

                foreach (var childController in this.childControllers) {
                    if (childController is ITitanController) {
                        ((ITitanController)childController).Session = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the WCF client event controller proxy for this controller.
        /// </summary>
        /// <value>The client event controller.</value>
        protected virtual TitanClientAdaptor<IPlaybackEvents, INotifyPlaybackEventsEvents> PlaybackEventsClient
        {
            get
            {
                return titanPlaybackEventsClient;
            }
            set
            {
                // Runs only on an actual change. The old client's LiveStateChanged handler is
                // removed and DisposeCallbackInterface runs before the swap; the new client is
                // hooked up and InitaliseCallbackInterface runs after it. Setting null, as
                // OnSessionDisconnected does, only tears the old client down.
                if (titanPlaybackEventsClient != value) {
                    if (titanPlaybackEventsClient != null) {
                        titanPlaybackEventsClient.CallbackEvents.LiveStateChanged -= OnLiveStateChanged;
                        DisposeCallbackInterface(titanPlaybackEventsClient.CallbackEvents);
                    }

                    titanPlaybackEventsClient = value;

                    if (titanPlaybackEventsClient != null) {
                        titanPlaybackEventsClient.CallbackEvents.LiveStateChanged += OnLiveStateChanged;
                        InitaliseCallbackInterface(titanPlaybackEventsClient.CallbackEvents);
                    }
                }
            }
        }


        /// <summary>
        /// Allows specific implmenters to initialise their callback interface.
        /// </summary>
        protected virtual void InitaliseCallbackInterface(INotifyPlaybackEventsEvents callbackInterface) {}


        /// <summary>
        /// Allows specific implmenters to dispose of their callback interface.
        /// </summary>
        protected virtual void DisposeCallbackInterface(INotifyPlaybackEventsEvents callbackInterface) { }


        #endregion //ITitanController Members

        #region Private Fields

        TitanClientAdaptor<IPlaybackEvents, INotifyPlaybackEventsEvents> titanPlaybackEventsClient;

        protected TitanClientAdaptor<ICueLibrary, INullInterface> titanCueLibraryClient;

        TitanClientAdaptor<ILivePlayback, INullInterface> titanLivePlaybackClient;

        #endregion //Private Fields

        #region Protected Fields

        /// <summary>
        /// Lets subclasses queue their own work on the same low-priority queue, under a key they
        /// choose.
        /// </summary>
        protected void LiveUpdate(object key, Delegate updatemethod, params object[] parameters)
        {
            lowPriorityWorkQueue.UniqueInvoke(key, updatemethod, parameters);
        }

        /// <summary>
        /// The remote object implementing <see cref="Weltezo.Acw.Titan.Playbacks.Events.IPlaybackEvents"/>.
        /// </summary>
        public virtual IPlaybackEvents TitanPlaybackEvents
        {
            get
            {
                // Null whenever no events client is set, for example before the session connects
                // or after it disconnects.
                if (PlaybackEventsClient != null) return PlaybackEventsClient.Client;
                return null;
            }
        }

        #endregion //Protected Fields

        #region Protected Methods

        #region Handling session connections and disconnections

        /// <summary>
        /// The events client is built with two actions the session runs: one to subscribe, which
        /// sets an event frequency of 3 and then calls onSessionConnected, and one to unsubscribe
        /// every event for this client id. Polling starts last, once the clients are assigned.
        /// </summary>
        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            titanCueLibraryClient = Session.GetClient<ICueLibrary>();
            titanLivePlaybackClient = Session.GetClient<ILivePlayback>();
            
            PlaybackEventsClient = 
                Session.GetClient<IPlaybackEvents,INotifyPlaybackEventsEvents>(
                subscribeEventsAction: c =>
                {
                    c.EventFrequency = 3;
                    onSessionConnected(c);
                },
                unsubscribeEventsAction: c =>
                {
                    c.UnSubscribeAll(Session.ClientId.ClientId);
                }
                );

            StartPollTimer();
        }

        /// <summary>
        /// Subscribes to LiveStateChanged with an allow-all filter under this session's client id.
        /// Overrides can change what is subscribed.
        /// </summary>
        protected virtual void onSessionConnected(IPlaybackEvents playbackevents)
        {
            playbackevents.Subscribe(
                PlaybackEvents.LiveStateChanged,
                new AcwAllowAllEventFilter(),
                Session.ClientId.ClientId,
                false); 
        }

        /// <summary>
        /// After this runs, CueLibrary and LivePlayback return null. UpdateInfoItemMarshalled and
        /// PollUpdateInfoItemTask then return early, and PlaybackNotFound skips clearing cues.
        /// </summary>
        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            PlaybackEventsClient = null;
            titanCueLibraryClient = null;
            titanLivePlaybackClient = null;
        }

        protected virtual ICueLibrary CueLibrary
        {
            get
            {
                if (titanCueLibraryClient != null) return titanCueLibraryClient.Client;
                return null;
            }
        }

        protected virtual ILivePlayback LivePlayback
        {
            get
            {
                if (titanLivePlaybackClient != null) return titanLivePlaybackClient.Client;
                return null;
            }
        }

        #endregion //Handling session connections and disconnections

        #region IDisposable Members

        /// <summary>
        /// Stops the queue at most once, and only on an explicit dispose. The disposed flag is set
        /// and the base is disposed even if Stop throws.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            try {
                if (disposing) {
                    if (!disposed) {
                        lowPriorityWorkQueue.Stop();
                    }
                }
            }
            finally {
                disposed = true;
                base.Dispose(disposing);
            }
        }
        #endregion

        /// <summary>
        /// Always reports that polling is needed; PollItem decides for each item.
        /// </summary>
        protected override bool PollRequired
        {
            get { return true; }
        }

        #endregion //Protected Methods

        #region IInfoController<int> Members

        /// <summary>
        /// Both methods key registration by the handle's PlaybackId, so every handle of one
        /// playback uses the same info item.
        /// </summary>
        public virtual void RegisterInfoClient(object client, PlaybackHandle handle)
        {
            RegisterInfoClient(client, handle.PlaybackId);
        }

        public virtual void DeRegisterInfoClient(object client, PlaybackHandle handle)
        {
            DeRegisterInfoClient(client, handle.PlaybackId);
        }

        /// <summary>
        /// The as cast yields null for a stored item that is not a PlaybackStateInfo.
        /// </summary>
        public virtual PlaybackStateInfo GetInfo(int playbackId)
        {
            return GetInfoItem(playbackId) as PlaybackStateInfo;
        }

        public virtual PlaybackStateInfo GetInfo(int playbackId, GetInfoOptions options)
        {
            return GetInfoItem(playbackId, options) as PlaybackStateInfo;
        }

        protected override void InfoItemAdded(int id)
        {
        }

        protected override void InfoItemRemoved(int id)
        {
        }

        #endregion

        public void UpdatePlaybackInfo(int playbackId)
        {
            UpdateInfoItem(playbackId);
        }

        /// <summary>
        /// Both variants ensure the item exists with the same options and then run one update. This
        /// one queues the update asynchronously; CreateOrUpdateInfoItem runs it on the calling
        /// thread.
        /// </summary>
        public void CreateOrUpdateInfoItemAsync(int playbackId)
        {
            this.EnsureItemExists(playbackId, GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate | GetInfoOptions.ForceAsyncUpdate);
            this.UpdateInfoItemAsync(playbackId);
        }

        public void CreateOrUpdateInfoItem(int playbackId)
        {
            this.EnsureItemExists(playbackId, GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate | GetInfoOptions.ForceAsyncUpdate);
            this.UpdateInfoItem(playbackId);
        }

        /// <summary>
        /// Full refresh of one item. The old cue list is kept so the cue controller receives both
        /// lists. The playback is then reloaded from the cue library and its context stream set to
        /// the programmers' AB output stream. Next the cues are updated and the subclass fills in
        /// its data, then the live state for that stream is pulled, and finally listeners are told.
        /// Without a cue-library client, nothing happens.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            ICueLibrary library = CueLibrary;
            if (library == null) return;

            try {
                PlaybackStateInfo playbackInfo = (PlaybackStateInfo)info;

                // Null on the first load, when no playback data has been fetched yet.
                List<int> oldCues = playbackInfo.PlaybackInfo != null ? playbackInfo.PlaybackInfo.Cues : null;

                playbackInfo.PlaybackInfo = library.GetPlayback(id);
                playbackInfo.SetContextStream(playbackController.Programmers.ABOutputStream);

                cueController.UpdateCues(playbackInfo, oldCues);

                FillInSpecificInfo(playbackInfo, id);

                ILivePlayback livePlayback = LivePlayback;
                if (livePlayback != null) {
                    UpdateInfoItemLivePlaybackInfo(playbackInfo, livePlayback.LiveState(id, playbackInfo.ContextStream));
                }
                playbackInfo.OnPlaybackInformationUpdated();

            }
            catch (System.ServiceModel.FaultException<TitanPlaybackNotFoundException>) {
                // A fault saying the playback is missing removes the item. Other communication
                // errors are only logged, and any fields already set in this pass stay set.
                PlaybackNotFound(id);
            }
            catch (System.ServiceModel.CommunicationException ex) {
				ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Queued under the key built from the playback id and the current AB output stream.
        /// </summary>
        protected override void PollUpdateInfoItem(int key)
        {
            lowPriorityWorkQueue.UniqueInvoke(
                LivePlaybackInformation.GetKey(key, this.playbackController.Programmers.ABOutputStream), 
                new Action<int>(PollUpdateInfoItemTask),
                key);
        }

        /// <summary>
        /// Called during each full update after the cues are refreshed and before the live state is
        /// read.
        /// </summary>
        protected abstract void FillInSpecificInfo(PlaybackStateInfo playbackInfo, int id);

        /// <summary>
        /// Skipped while there is no live-playback client or the hub is not connected. A missing
        /// cached item is treated as a deleted playback. The fetched state goes through
        /// ProcessLiveStateChanged, the same path as pushed events. Timeouts and communication
        /// errors are logged, and the item is kept.
        /// </summary>
        private void PollUpdateInfoItemTask(int playbackId)
        {
            if (LivePlayback == null || !Session.IsHubConnected) return;

            try {
                PlaybackStateInfo info = GetInfo(playbackId);
                if (info == null) {
                    PlaybackNotFound(playbackId);
                    return;
                }
                LivePlaybackInformation liveInfo = LivePlayback.LiveState(playbackId, info.ContextStream);
                ProcessLiveStateChanged(liveInfo);
            }
            catch (System.ServiceModel.FaultException<TitanPlaybackNotFoundException>) {
                PlaybackNotFound(playbackId);
            }
            catch (System.ServiceModel.CommunicationException ex) {
				ExceptionManager.LogException(ex, TraceEventType.Error);
            }
            catch (TimeoutException ex) {
				ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// The item's cue list is emptied, and the old cues go to the cue controller, only when the
        /// item is cached and a cue-library client exists. Whatever happens there, the item is then
        /// deleted and the playback controller is told the playback was deleted.
        /// </summary>
        public virtual void PlaybackNotFound(int id)
        {
            StateInfo info;
            if (TryGetInfoItem(id, out info) && (CueLibrary != null)) {
                try {
                    PlaybackStateInfo playbackInfo = (PlaybackStateInfo)info;
                    if (playbackInfo.PlaybackInfo != null) {
                        List<int> oldCues = playbackInfo.PlaybackInfo.Cues;
                        playbackInfo.PlaybackInfo.Cues = new List<int>();
                        cueController.UpdateCues(playbackInfo, oldCues);
                    }
                }
                catch (Exception ex) {
					ExceptionManager.LogException(ex, TraceEventType.Error);
                }
            }
            InfoItemDeleted(id);
            playbackController.OnPlaybackDeleted(id);
        }

        /// <summary>
        /// Keeps polling a playback that has live info and is either running or has active cues. A
        /// macro playback is also polled while disabled. Example: a stopped playback with no active
        /// cues returns false, as does an id with no cached info.
        /// </summary>
        protected override bool PollItem(int id)
        {
            var playbackInfo = GetInfo(id);
            var liveInfo = playbackInfo?.LivePlaybackInfo;

            bool playbackIsMacro = playbackInfo?.PlaybackInfo?.Type == Weltezo.Acw.Titan.AcwPlaybackType.Macro;

            if ((playbackInfo != null) && (liveInfo != null)) {
                if ((liveInfo.State == LivePlaybackStates.Running) ||
                    (liveInfo.ActiveCues?.Any() == true)) { return true; }
                return playbackIsMacro && liveInfo.State == LivePlaybackStates.Disabled;
            }
            return false;
        }

        /// <summary>
        /// Merges one stream's new live state into info and raises the events that follow from it.
        /// The first state seen for a stream goes through the early-return branch. Later states are
        /// compared with the stored one to decide on level, crossfade, activation and live-cue
        /// events.
        /// </summary>
        protected virtual void UpdateInfoItemLivePlaybackInfo(PlaybackStateInfo info, LivePlaybackInformation newLiveInfo)
        {
            AcwOutputStream stream = newLiveInfo.Stream;

            IReadOnlyList<PlaybackHandle> handles = playbackController.GetAllPlaybackHandles(newLiveInfo.Id);
            bool raiseLiveCueChangedEvent = false;
            bool raisePlaybackActivatedEvent = false;
            bool raisePlaybackDeactivatedEvent = false;
            bool stateChange = false;
            bool otherStreamChanged = false;

            // True when LevelSetByClientId equals this session's client id. The value is passed to
            // OnLivePlaybackInfoUpdated in both branches.
            bool isFromAnotherClient = (newLiveInfo.LevelSetByClientId == this.Session.ClientId);

            // Indexed by the stream's numeric value, so each output stream keeps its own last
            // state.
            LivePlaybackInformation oldLiveInfo = info.LivePlaybackInfos[(int)stream];
            if (oldLiveInfo != null) {

                stateChange = oldLiveInfo.State != newLiveInfo.State;

                // Only the live cue and the number of active cues are compared. Example: active
                // cues {1,2} replaced by {1,3} under the same live cue leaves this false.
                raiseLiveCueChangedEvent = (
                    (oldLiveInfo.LiveCue != newLiveInfo.LiveCue) ||
                    ((oldLiveInfo.ActiveCues.Count() != newLiveInfo.ActiveCues.Count())));

                // Stored before any event is raised, so handlers that read LivePlaybackInfos see
                // the new state.
                info.LivePlaybackInfos[(int)stream] = newLiveInfo;

                if (oldLiveInfo.Level != newLiveInfo.Level) {
                    info.RaisePlaybackFaderLevelChangedEvent(stream, HandleFaderMode.Level, newLiveInfo.Level, newLiveInfo.LevelSetByClientId);
                }

                LiveCueState cueState = newLiveInfo.MultipleCuesLiveCueState;

                if (oldLiveInfo.CueProgress != newLiveInfo.CueProgress) {
                    bool raiseManualCrossfadeEvent = false;

                    // Crossfade progress is reported in two cases: in FadeManual when another
                    // client set it, and in the captured, left and right states only if the
                    // playback was captured for a manual crossfade. Other states report nothing.
                    switch (cueState)
                    {
                        case LiveCueState.FadeManual:
                            raiseManualCrossfadeEvent = !(newLiveInfo.ManualCrossfadeSetByClientId == this.Session.ClientId);
                            break;

                        case LiveCueState.CapturedState:
                        case LiveCueState.LeftCue:
                        case LiveCueState.RightCueload:
                        case LiveCueState.RightCueAtSpeed:
                            raiseManualCrossfadeEvent = newLiveInfo.PreviouslyCapturedForManualCrossfade;
                            break;
                    }

                    if (raiseManualCrossfadeEvent) {
                        info.RaisePlaybackFaderLevelChangedEvent(stream, HandleFaderMode.ManualCrossfade, newLiveInfo.CueProgress, newLiveInfo.LevelSetByClientId);
                    }
                }

            }
            else {
                // First state for this stream. A level above zero is reported as a fader change,
                // and a non-stopped Live state marks handles as playing.
                info.LivePlaybackInfos[(int)stream] = newLiveInfo;

                if (newLiveInfo.Level > 0.0f) {
                    info.RaisePlaybackFaderLevelChangedEvent(stream, HandleFaderMode.Level, newLiveInfo.Level, newLiveInfo.LevelSetByClientId);
                }

                if ((newLiveInfo.State != LivePlaybackStates.Stopped) &&
                    (stream == AcwOutputStream.Live)) {
                    // It was previously inactive
                    PlaybackHandle firstInactiveHandle = null;
                    // Every handle that is not playing is set to playing. firstInactiveHandle ends
                    // as the last such handle, and OnPlaybackActivated is raised once for it.
                    foreach (PlaybackHandle handle in handles) {
                        if (handle.Playing == false) {
                            handle.Playing = true;
                            firstInactiveHandle = handle;
                        }
                    }

                    if (firstInactiveHandle != null)
                        playbackController.OnPlaybackActivated(firstInactiveHandle, false);
                }


                info.OnLivePlaybackInfoUpdated(new Handles.EventArgs<bool>(isFromAnotherClient));

                // Queued under the empty-string key, the same key every playback uses for this
                // notice, so it runs on the queue thread.
                if ((newLiveInfo.LiveCue > 0) || (newLiveInfo.ActiveCues.Count() > 0)) {
                    lowPriorityWorkQueue.UniqueInvoke(string.Empty, new Action(playbackController.OnLiveCueChanged));
                }

                return;
            }


            // In AB mode, an AB-stream update is compared with the stored Live-stream state; any
            // difference in live cue, level or manual crossfade level sets otherStreamChanged.
            // streamBInfo is the state stored just above, so it is never null here.
            if (stream == AcwOutputStream.AB && playbackController.Programmers.IsInABMode) {
                LivePlaybackInformation streamBInfo = info.LivePlaybackInfos[(int)AcwOutputStream.AB];
                LivePlaybackInformation streamAInfo = info.LivePlaybackInfos[(int)AcwOutputStream.Live];

                if (streamAInfo != null) {
                    if ((streamBInfo.LiveCue != streamAInfo.LiveCue) || (streamBInfo.Level != streamAInfo.Level) || (streamBInfo.ManualCrossfadeLevel != streamAInfo.ManualCrossfadeLevel)) {
                        otherStreamChanged = true;
                    }
                }
            }

            if (stateChange || otherStreamChanged) {
                // Handle flags change only for a Live-stream state change. When only the other
                // stream differs, the loop visits each handle without changing it.
                foreach (PlaybackHandle controllerPlaybackHandle in handles) {

                    if (stateChange && stream == AcwOutputStream.Live) {
                        // Not stopped: an idle handle becomes playing. A handle that is already
                        // playing still raises activation when an AB-stream state exists.
                        if (newLiveInfo.State != LivePlaybackStates.Stopped) {
                            if (!controllerPlaybackHandle.Playing)
                            {
                                // It was previously inactive
                                raisePlaybackActivatedEvent = true;
                                controllerPlaybackHandle.Playing = true;
                                continue;
                            }

                            // It was already active, but if the other stream is active then we should deactivate that one on screen...
                            if (info.LivePlaybackInfos[(int)AcwOutputStream.AB] != null) {
                                raisePlaybackActivatedEvent = true;
                                controllerPlaybackHandle.Playing = true;
                                continue;
                            }

                            continue;
                        }
                        // Stopped: a playing handle is cleared. A handle that is already idle
                        // still raises deactivation when an AB-stream state exists.
                        if (controllerPlaybackHandle.Playing)
                        {
                            // It was previously active
                            raisePlaybackDeactivatedEvent = true;
                            controllerPlaybackHandle.Playing = false;
                            continue;
                        }

                        // It was already inactive, but if the other stream is active then we should activate this one on screen...
                        if (info.LivePlaybackInfos[(int)AcwOutputStream.AB] != null) {
                            raisePlaybackDeactivatedEvent = true;
                            controllerPlaybackHandle.Playing = false;
                            continue;
                        }
                    }

                }
            }

            // Every handle is marked as having a change on the AB stream.
            if (otherStreamChanged) {
                foreach (PlaybackHandle handle in handles) {
                    handle.StreamStateChange = AcwOutputStream.AB;
                }
            }

            // The flags are set only inside the handle loop, so handles has an element for
            // First(). At most one event is raised, for the first handle, and activation takes
            // precedence over deactivation.
            if (raisePlaybackActivatedEvent) {
                playbackController.OnPlaybackActivated(handles.First(), false);
            }
            else if (raisePlaybackDeactivatedEvent) {
                playbackController.OnPlaybackDeactivated(handles.First(), false, true);
            }

            info.OnLivePlaybackInfoUpdated(new Handles.EventArgs<bool>(isFromAnotherClient));

            if (raiseLiveCueChangedEvent) {
                lowPriorityWorkQueue.UniqueInvoke(string.Empty, new Action(playbackController.OnLiveCueChanged));
            }
        }

        /// <summary>
        /// Only cue-fixture handles that still have no controller are assigned one.
        /// </summary>
        private void Handles_HandlesReset(object sender, EventArgs e)
        {
            // When handles are reset, we need to ensure the playback fader handles for cue fixtures are all set, 
            // becuase they don't exist until the handles have all been loaded...
            foreach (KeyValuePair<int, StateInfo> pair in infoMap) {
                PlaybackStateInfo playbackInfo = pair.Value as PlaybackStateInfo;
                if (playbackInfo != null) {
                    foreach (int key in playbackInfo.CuesInfo.Keys) {
                        foreach (KeyValuePair<int, PlaybackCueFixtureHandle> cueFixturePair in playbackInfo.CuesInfo[key].Fixtures) {
                            if (cueFixturePair.Value.Controller == null) {
                                cueFixturePair.Value.Controller = this.playbackController.Handles;
                            }
                        }
                    }
                }
            }
        }

        #region Disposable members

        private bool disposed;

        /// <summary>
        /// Created with every instance but started only by the constructor that takes controllers.
        /// </summary>
        private InvokeQueue<object> lowPriorityWorkQueue = new InvokeQueue<object>();

        #endregion //Disposable members

        #region IWaitable members

        /// <summary>
        /// Flushes the the pending work queue for this controller.
        /// </summary>
        public override void Reset()
        {
            // Pending queued work is dropped before the base class resets.
            lowPriorityWorkQueue.Clear();
            base.Reset();
        }

        /// <summary>
        /// Blocks the calling thread until all pending tasks have been processed or the timeout has elapsed.
        /// </summary>
        /// <param name="timeout">The amount of time to wait.  A value of zero will return immediatley without waiting
        ///  and a value of <c>TimeSpan.MaxValue</c> will gurantee that the wait operation will(ish) never timeout.</param>
        /// <returns>Will return <c>true</c> if all tasks/operations completed within the specified timemout or
        /// <c>false</c> otherewise.
        /// </returns>
        public override bool WaitForAsync(TimeSpan timeout)
        {
            // The queue is flushed first, with the timeout clamped to int milliseconds; for
            // example, TimeSpan.MaxValue becomes int.MaxValue. The base then waits with the full
            // timeout again, so the total wait can approach twice the timeout. Both waits must
            // succeed for true.
            bool ret1 = this.lowPriorityWorkQueue.Flush((int) Math.Min(timeout.TotalMilliseconds, int.MaxValue));

            bool ret2 = base.WaitForAsync(timeout);

            return ret1 && ret2;
        }

        #endregion //IWaitable members
    }
}
