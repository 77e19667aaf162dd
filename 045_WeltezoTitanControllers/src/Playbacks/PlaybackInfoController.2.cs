/*
 * Keeps one state item per playback id in step with a Titan session. When the session connects,
 * the controller takes cue library, live playback and playback events clients and subscribes to
 * live updates. It queues each live-state item, each poll and each cue-change notification on a
 * below-normal-priority work queue under a string key. A full refresh pulls the playback
 * definition from the cue library, updates its cues, lets the subclass add its own info and then
 * merges live state. The live-state merge compares old and new state per output stream to set the
 * handle's Playing flag and to notify the PlaybackController. A playback the server reports as
 * missing has its cues cleared and its item deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Weltezo.Titan.Controllers;
using Weltezo.Acw.Titan;
using Weltezo.Acw;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Session;

using Weltezo.General.Utilities;
using Weltezo.General.ExceptionHandling;
using Weltezo.Acw.Titan.Playbacks.Events;
using Weltezo.Acw.Events;
using System.Threading;
using System.Diagnostics;

namespace Weltezo.Titan.Controllers.Playbacks
{
    /// <summary>
    /// With UseSynchronizationContext false, WCF does not marshal callbacks to a captured
    /// synchronization context, so event handlers here run on WCF worker threads.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public abstract class PlaybackInfoController : InfoController<int>, ITitanController
    {
        /// <summary>
        /// Set only by the two-argument constructor. They stay null under the parameterless one.
        /// </summary>
        protected PlaybackCueController cueController;
        protected PlaybackController playbackController;

        /// <summary>
        /// Created with the instance but started only by the two-argument constructor. Live-state
        /// items, polls and OnLiveCueChanged calls all run on it, each queued under a string key.
        /// </summary>
        private readonly InvokeQueue<string> lowPriorityWorkQueue = new InvokeQueue<string>();

        private ITitanSession session;

        /// <summary>
        /// Change this only through the PlaybackEventsClient property, so that the LiveStateChanged
        /// handler and the callback-interface hooks are attached and detached in pairs.
        /// </summary>
        private TitanClientAdaptor<IPlaybackEvents, INotifyPlaybackEventsEvents> titanPlaybackEventsClient;
        protected TitanClientAdaptor<ICueLibrary, INullInterface> titanCueLibraryClient;
        private TitanClientAdaptor<ILivePlayback, INullInterface> titanLivePlaybackClient;

        /// <summary>
        /// Created once and reused for every queued live-state item.
        /// </summary>
        readonly ProcessLiveStateChangedHandler ProcessLiveStateChangedDelegate;

        public PlaybackInfoController(PlaybackController playbackController, PlaybackCueController cueController)
            : base(true)
        {
            this.playbackController = playbackController;
            this.cueController = cueController;
            // The handler is attached before Start, so a failure in the very first work item is
            // already logged.
            lowPriorityWorkQueue.UnhandledException += lowPriorityWorkQueue_UnhandledException;
            lowPriorityWorkQueue.Start(ThreadPriority.BelowNormal);
                                 ProcessLiveStateChangedDelegate = ProcessLiveStateChanged;
        }

        /// <summary>
        /// The throw/catch wraps the raw exception object in an ObvolinException whose message
        /// names this controller through ToString, then logs it as Critical without rethrowing. If
        /// ExceptionObject is not an Exception, the cast itself throws inside the try, and that
        /// exception is logged instead.
        /// </summary>
        private void lowPriorityWorkQueue_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {               
                throw new ObvolinException(string.Format("An error occurred in the {0} work queue.", ToString()), (Exception)e.ExceptionObject);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Critical);
            }
        }

        /// <summary>
        /// Leaves the controllers, the work queue start and the cached delegate unset.
        /// </summary>
        public PlaybackInfoController() : base(false)
        {
        }
        #region ITitanController Members

        /// <summary>
        /// Runs on the WCF callback thread. It only queues work: each item goes on the low-priority
        /// queue under its own string key, with its LivePlaybackInformation as the argument. A null
        /// info or a null item collection is ignored, and errors while queueing are logged as
        /// Error.
        /// </summary>
        public void OnLiveStateChanged(object sender, LiveStateChangedEventArgs e)
        {
            var livePlaybackInfo = e.LivePlaybackInfo;
            if (livePlaybackInfo == null || livePlaybackInfo.Items == null) return;
            try
            {
                foreach (var item in livePlaybackInfo.Items)
                {                   
                    lowPriorityWorkQueue.UniqueInvoke((string)item.Key,
                    ProcessLiveStateChangedDelegate, item.Value);
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        #region Delegates

        delegate void ProcessLiveStateChangedHandler(LivePlaybackInformation liveInfo);

        /// <summary>
        /// Runs on the work queue. Live state is applied only to playbacks that already have a
        /// PlaybackStateInfo item; updates for untracked ids are dropped. It passes fireSelfUpdated
        /// true, unlike the full refresh. Any exception is caught and logged as Critical here.
        /// </summary>
        void ProcessLiveStateChanged(LivePlaybackInformation playbackState)
        {
            try
            {
                StateInfo info;
                if (TryGetInfoItem(playbackState.Id, out info) && info is PlaybackStateInfo)                
                    UpdateInfoItemLivePlaybackInfo((info as PlaybackStateInfo), playbackState, true);
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Critical);
            }
        }

        #endregion

        /// <summary>
        /// This handler and the five below are empty, so playback, tracking, palette, generic,
        /// fixture and macro events have no effect in this class.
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

        /// <summary>
        /// The old session's Connected/Disconnected handlers are removed before the new ones are
        /// added. Assigning the same session again therefore leaves exactly one subscription, and
        /// assigning null detaches completely. The value, null included, is also pushed to every
        /// child controller that implements ITitanController.
        /// </summary>
        public ITitanSession Session
        {
            get { return session; }
            set
            {
                if (session != null)
                {
                    session.Connected -= OnSessionConnected;
                    session.Disconnected -= OnSessionDisconnected;
                }

                session = value;
                if (session != null)
                {

                    session.Connected += OnSessionConnected;
                    session.Disconnected += OnSessionDisconnected;
                }

                // recursivly set the session on all child controllers also
                foreach (var item in childControllers)
                {
                    if (item is ITitanController)
                    {
                        (item as ITitanController).Session = value;
                    }
                }
            }
        }

        /// <summary>
        /// Assigning the same instance does nothing. Otherwise the old client loses its
        /// LiveStateChanged handler and goes through DisposeCallbackInterface, and then the new one
        /// gets the handler and InitaliseCallbackInterface. Assigning null, as on disconnect,
        /// performs only the teardown half.
        /// </summary>
        protected virtual TitanClientAdaptor<IPlaybackEvents, INotifyPlaybackEventsEvents> PlaybackEventsClient
        {
            get { return titanPlaybackEventsClient; }
            set
            {
                if (titanPlaybackEventsClient != value)
                {
                    if (titanPlaybackEventsClient != null)
                    {
                        titanPlaybackEventsClient.CallbackEvents.LiveStateChanged -=
                            OnLiveStateChanged;

                        DisposeCallbackInterface(titanPlaybackEventsClient.CallbackEvents);
                    }
                    titanPlaybackEventsClient = value;
                    if (titanPlaybackEventsClient != null)
                    {
                        titanPlaybackEventsClient.CallbackEvents.LiveStateChanged +=
                            OnLiveStateChanged;
                        InitaliseCallbackInterface(titanPlaybackEventsClient.CallbackEvents);
                    }
                }
            }
        }

        /// <summary>
        /// These are hooks for subclasses, called by the PlaybackEventsClient setter on each attach
        /// and detach.
        /// </summary>
        protected virtual void InitaliseCallbackInterface(INotifyPlaybackEventsEvents callbackInterface)
        {
        }

        protected virtual void DisposeCallbackInterface(INotifyPlaybackEventsEvents callbackInterface)
        {
        }

        /// <summary>
        /// Lets subclasses put their own work on the same low-priority queue under a key of their
        /// choosing.
        /// </summary>
        protected void LiveUpdate(string key, Delegate updatemethod, params object[] parameters)
        {
            lowPriorityWorkQueue.UniqueInvoke(key, updatemethod, parameters);
        }

        /// <summary>
        /// Returns null while no events client is held, for example before connect or after
        /// disconnect.
        /// </summary>
        public virtual IPlaybackEvents TitanPlaybackEvents
        {
            get
            {
                if (PlaybackEventsClient != null)
                {
                    return PlaybackEventsClient.Client;
                }

                return null;
            }
        }

        /// <summary>
        /// The cue library and live playback clients are taken straight from the session. The
        /// events client goes through the property so its callbacks get wired. The first lambda
        /// sets EventFrequency and subscribes through onSessionConnected; the second unsubscribes
        /// everything for this session's client id.
        /// </summary>
        protected virtual void OnSessionConnected(object sender, EventArgs e)
        {
            titanCueLibraryClient = Session.GetClient<ICueLibrary>();
            titanLivePlaybackClient = Session.GetClient<ILivePlayback>();
            PlaybackEventsClient = Session.GetClient<IPlaybackEvents, INotifyPlaybackEventsEvents>(
                c =>
                    {
                        c.EventFrequency = 3;
                        onSessionConnected(c);
                    },
                c => c.UnSubscribeAll(Session.ClientId.ClientId));
        }

        /// <summary>
        /// An override that does not call base drops the OnLiveUpdate subscription, and
        /// OnLiveStateChanged then receives no live updates. The allow-all filter passes every
        /// playback's live updates for this client id.
        /// </summary>
        protected virtual void onSessionConnected(IPlaybackEvents playbackevents)
        {
            playbackevents.Subscribe(PlaybackEvents.OnLiveUpdate, new AcwAllowAllEventFilter(),
                Session.ClientId.ClientId);
        }

        /// <summary>
        /// The events client is cleared through the property so its handler is detached. Afterwards
        /// CueLibrary and LivePlayback return null, so full refreshes and poll tasks do nothing
        /// until the next connect.
        /// </summary>
        protected virtual void OnSessionDisconnected(object sender, EventArgs e)
        {
            PlaybackEventsClient = null;
            titanCueLibraryClient = null;
            titanLivePlaybackClient = null;
        }

        /// <summary>
        /// Null while disconnected. Every caller in this class checks for null before use.
        /// </summary>
        protected virtual ICueLibrary CueLibrary
        {
            get
            {
                if (titanCueLibraryClient != null)
                {
                    return titanCueLibraryClient.Client;
                }
                return null;
            }
        }

        protected virtual ILivePlayback LivePlayback
        {
            get
            {
                if (titanLivePlaybackClient != null)
                {
                    return titanLivePlaybackClient.Client;
                }
                return null;
            }
        }

        bool disposed;

        /// <summary>
        /// The work queue is stopped only on an explicit dispose and only the first time. The
        /// finally block sets disposed and calls base.Dispose even if Stop throws, and a repeated
        /// call still reaches base.Dispose.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (!disposed)
                    {
                        lowPriorityWorkQueue.Stop();
                    }
                }

            }
            finally
            {
                disposed = true;
                base.Dispose(disposing);
            }
        }

        #endregion

        #region Info Controller methods
        /// <summary>
        /// Always true here. Per-item choice and work are supplied by PollItem and
        /// PollUpdateInfoItem.
        /// </summary>
        protected override bool PollRequired
        {
            get { return true; }
        }

        /// <summary>
        /// Registration is keyed by handle.PlaybackId, so a null handle throws. Deregistration
        /// needs a handle with the same id.
        /// </summary>
        public virtual void RegisterInfoClient(object client, PlaybackHandle handle)
        {
            base.RegisterInfoClient(client, handle.PlaybackId);
        }

        public virtual void DeRegisterInfoClient(object client, PlaybackHandle handle)
        {
            base.DeRegisterInfoClient(client, handle.PlaybackId);
        }

        /// <summary>
        /// Returns null when no item is stored for the id, or when the stored item is not a
        /// PlaybackStateInfo.
        /// </summary>
        public virtual PlaybackStateInfo GetInfo(int playbackId)
        {
            return GetInfoItem(playbackId) as PlaybackStateInfo;
        }

        public virtual PlaybackStateInfo GetInfo(int playbackId, InfoController<int>.GetInfoOptions options)
        {
            return GetInfoItem(playbackId, options) as PlaybackStateInfo;
        }

        protected override void InfoItemAdded(int id)
        {
        }

        protected override void InfoItemRemoved(int id)
        {
        }

        public void UpdatePlaybackInfo(int playbackId)
        {
            UpdateInfoItem(playbackId);
        }

        /// <summary>
        /// Makes sure the item exists, using the async-update and stale-read flags, and then
        /// requests an asynchronous refresh for it.
        /// </summary>
        public void CreateOrUpdateInfoItemAsync(int playbackId)
        {
            EnsureItemExists(playbackId, GetInfoOptions.ForceAsyncUpdate | GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate);
            UpdateInfoItemAsync(playbackId);
        }

        protected abstract void FillInSpecificInfo(PlaybackStateInfo playbackInfo, int id);

        /// <summary>
        /// Does nothing while there is no cue library client. The old cue list is captured before
        /// GetPlayback replaces PlaybackInfo, so UpdateCues can compare old and new cues; the old
        /// list is null on the first fill. The context stream is set before the live state is read,
        /// because LiveState is queried with ContextStream. FillInSpecificInfo runs after the cues
        /// are updated, live state is merged with fireSelfUpdated false, and
        /// OnPlaybackInformationUpdated is raised last.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(int id, StateInfo info)
        {
            if (CueLibrary != null)
            {
                try
                {
                    // Throws InvalidCastException if the stored item is not a PlaybackStateInfo;
                    // only the two catches below are handled here.
                    PlaybackStateInfo playbackStateInfo = (PlaybackStateInfo) info;

                    var oldCues = playbackStateInfo.PlaybackInfo == null ? null : playbackStateInfo.PlaybackInfo.Cues;

                    playbackStateInfo.PlaybackInfo = CueLibrary.GetPlayback(id);

                    playbackStateInfo.SetContextStream(playbackController.Programmers.ABOutputStream);
                    cueController.UpdateCues(playbackStateInfo, oldCues);

                    FillInSpecificInfo(playbackStateInfo, id);

                    if (LivePlayback != null)
                    {
                        UpdateInfoItemLivePlaybackInfo(playbackStateInfo,
                                                       LivePlayback.LiveState(id, playbackStateInfo.ContextStream), false);
                    }
                    playbackStateInfo.OnPlaybackInformationUpdated();
                }
                catch (FaultException<TitanPlaybackNotFoundException>)
                {
                    PlaybackNotFound(id);
                }
                catch (CommunicationException cex)
                {
                    ExceptionManager.LogException(cex, TraceEventType.Error);
                }
            }
        }

        /// <summary>
        /// Queued under the key that LivePlaybackInformation.GetKey builds from the playback id and
        /// the AB output stream, so repeated polls for one playback share a key.
        /// </summary>
        protected override void PollUpdateInfoItem(int key)
        {
            lowPriorityWorkQueue.UniqueInvoke(LivePlaybackInformation.GetKey(key, playbackController.Programmers.ABOutputStream), new Action<int>(PollUpdateInfoItemTask), key);
        }

        /// <summary>
        /// Skipped when there is no live playback client or the hub is not connected. The fetched
        /// state then goes through the same path as pushed live updates. A not-found fault deletes
        /// the item, and communication errors and timeouts are only logged.
        /// </summary>
        private void PollUpdateInfoItemTask(int playbackId)
        {
            if (LivePlayback == null || !Session.IsHubConnected)
                return;

            try
            {
                var playbackState = LivePlayback.LiveState(playbackId, GetInfo(playbackId).ContextStream);
                ProcessLiveStateChanged(playbackState);
            }
            catch (FaultException<TitanPlaybackNotFoundException>)
            {
                PlaybackNotFound(playbackId);
            }
            catch (CommunicationException cex)
            {
                ExceptionManager.LogException(cex, TraceEventType.Error);
            }
            catch (TimeoutException cex)
            {
                ExceptionManager.LogException(cex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// When the item exists and the cue library is connected, the old cue list is kept and
        /// PlaybackInfo gets a new empty list. UpdateCues then sees every old cue as gone; for
        /// example, Cues [1,2,3] becomes [] with oldCues still [1,2,3]. Deletion of the item and
        /// the controller notification run either way, even if the item was absent or the cleanup
        /// threw.
        /// </summary>
        public virtual void PlaybackNotFound(int id)
        {
            StateInfo info;
            if (TryGetInfoItem(id, out info) && CueLibrary != null)
            {
                try
                {
                    var playbackStateInfo = (PlaybackStateInfo)info;
                    if (playbackStateInfo.PlaybackInfo != null)
                    {
                        // make a copy of the old cues
                        List<int> oldCues = playbackStateInfo.PlaybackInfo.Cues;
                        playbackStateInfo.PlaybackInfo.Cues = new List<int>();

                        cueController.UpdateCues(playbackStateInfo, oldCues);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                }
            }
            
            InfoItemDeleted(id);
            playbackController.OnPlaybackDeleted(id);
        }

        protected override bool PollItem(int id)
        {
            // && binds tighter than ||, so this reads PlaybackOn || (Effect && CueOn). A playback
            // at PlaybackOn is polled. An effect at CueOn is polled, but a non-effect at CueOn is
            // not. PlaybackInfo is only dereferenced when the state is not PlaybackOn.
            PlaybackStateInfo info = GetInfo(id);
            return info!=null && info.LivePlaybackInfo != null &&
                   (info.LivePlaybackInfo.State == LivePlaybackStates.PlaybackOn ||
                    info.PlaybackInfo.Type == AcwPlaybackType.Effect &&
                    info.LivePlaybackInfo.State == LivePlaybackStates.CueOn);
        }

        #endregion

        #region PlaybackController manipulation



        /// <summary>
        /// LivePlaybackInfos holds one slot per output stream, indexed by the stream cast to int.
        /// The first update for a stream takes a short path that returns early. Later updates
        /// compare old and new state to decide level events, Playing changes and controller
        /// notifications, and those notifications fire only after the handle flags are set.
        /// </summary>
        protected virtual void UpdateInfoItemLivePlaybackInfo(PlaybackStateInfo info, LivePlaybackInformation newLiveInfo, bool fireSelfUpdated)
        {
            var stream = newLiveInfo.Stream;

            PlaybackHandle playbackHandle = null;

            bool cueChanged = false;
            bool playbackStarted=false;
            bool playbackStopped=false;
            bool stateChanged = false;
            bool abStateChanged = false;

            var oldLiveInfo = info.LivePlaybackInfos[(int) stream];

            if (oldLiveInfo != null)
            {
                if (oldLiveInfo.Level != newLiveInfo.Level)
                {
                    info.RaisePlaybackLevelChangedEvent(stream, newLiveInfo.Level);
                }
                stateChanged = (oldLiveInfo.State != newLiveInfo.State);
                // A cue change is detected only from LiveCue and from the number of ActiveCues.
                cueChanged = (oldLiveInfo.LiveCue != newLiveInfo.LiveCue) || (oldLiveInfo.ActiveCues.Count() != newLiveInfo.ActiveCues.Count());


                info.LivePlaybackInfos[(int) stream] = newLiveInfo;
            }
            else
            {
                info.LivePlaybackInfos[(int)stream] = newLiveInfo;
                // On the first update a level event is raised only for a level above zero, since
                // there is no previous level to compare with.
                if (newLiveInfo.Level > 0f)
                {
                    info.RaisePlaybackLevelChangedEvent(stream, newLiveInfo.Level);
                }
                if (newLiveInfo.State != LivePlaybackStates.AllOff)
                {
                    playbackHandle = playbackController.GetHandleFromId(newLiveInfo.Id) as PlaybackHandle;
                    if (playbackHandle != null)
                    {
                        // Only the manual output stream marks the handle as playing. Other streams
                        // just record their state.
                        if (stream == DefaultOutputStream.ManualOutputStream && !playbackHandle.Playing)
                        {
                            playbackHandle.Playing = true;
                            playbackController.OnPlaybackActivated(playbackHandle, false);
                        }
                       
                    }
                }

                info.OnLivePlaybackInfoUpdated(fireSelfUpdated, new EventArgs<bool>(newLiveInfo.LevelSetByClientId == Session.ClientId));
                if (newLiveInfo.LiveCue > 0 || newLiveInfo.ActiveCues.Count() >0)
                {
                    // OnLiveCueChanged is queued under the single key string.Empty, which is
                    // shared by every playback.
                    lowPriorityWorkQueue.UniqueInvoke(string.Empty, new Action(playbackController.OnLiveCueChanged));
                }
                return;
            }

            // The new info is already stored in the AB slot, so previewInfo is never null here,
            // while abInfo reads the manual stream slot. Any difference in live cue, level or
            // state between the two sets abStateChanged.
            if (stream == DefaultOutputStream.AbOutputStream && playbackController.Programmers.IsInABMode)
            {
                var previewInfo = info.LivePlaybackInfos[(int) DefaultOutputStream.AbOutputStream];
                var abInfo = info.LivePlaybackInfos[(int)DefaultOutputStream.ManualOutputStream];

                if (abInfo != null)
                {
                    if (previewInfo.LiveCue != abInfo.LiveCue ||
                        previewInfo.Level != abInfo.Level ||
                        previewInfo.State != abInfo.State)
                    {
                        abStateChanged = true;
                    }
                }
             }

            if (stateChanged || abStateChanged)
            {
                // The handle is looked up only when the state or the AB comparison changed, so
                // otherwise playbackHandle stays null.
                playbackHandle =
                    playbackController.GetHandleFromId(info.PlaybackInfo.Id) as PlaybackHandle;

                if (playbackHandle != null)
                {
                    // Playing is toggled only for a state change on the manual stream. For
                    // example, an old AllOff and a new PlaybackOn with Playing false sets Playing
                    // true and leads to OnPlaybackActivated.
                    if (stateChanged && stream == DefaultOutputStream.ManualOutputStream)
                    {
                        if (newLiveInfo.State != LivePlaybackStates.AllOff)
                        {
                            if (!playbackHandle.Playing)
                            {
                                playbackStarted = true;
                                playbackHandle.Playing = true;
                            }
                            else
                            {
                                // When the handle is already playing, a filled AB slot still
                                // reports a start, so OnPlaybackActivated fires again for an
                                // already playing handle.
                                var ab = info.LivePlaybackInfos[(int) DefaultOutputStream.AbOutputStream];
                                if (ab != null)
                                {
                                    playbackStarted = true;
                                    playbackHandle.Playing = true;
                                }
                            }
                        }
                        else
                        {
                            if (playbackHandle.Playing)
                            {
                                playbackStopped = true;
                                playbackHandle.Playing = false;
                            }
                            else
                            {
                                // The stop path mirrors the start path: a filled AB slot reports a
                                // stop even when the handle is not playing.
                                var ab = info.LivePlaybackInfos[(int) DefaultOutputStream.AbOutputStream];

                                if (ab != null)
                                {
                                    playbackStopped = true;
                                    playbackHandle.Playing = false;
                                }
                            }
                        }
                    }
                }
            }

            // The ABStateChange flag is set only when a handle was found by the lookup above.
            if (abStateChanged && playbackHandle != null)
            {
                playbackHandle.ABStateChange = true;
            }

            if (playbackStarted)
            {
                playbackController.OnPlaybackActivated(playbackHandle, false);
            }

            if (playbackStopped)
            {
                playbackController.OnPlaybackDeactivated(playbackHandle, false, true);
            }

            // True when the level came from this session's own client, so listeners can tell local
            // changes from remote ones.
            var levelSetByLocalClient = (newLiveInfo.LevelSetByClientId == Session.ClientId);
           
            info.OnLivePlaybackInfoUpdated(fireSelfUpdated, new EventArgs<bool>(levelSetByLocalClient));
         

            if (cueChanged)
            {
                lowPriorityWorkQueue.UniqueInvoke(string.Empty, new Action(playbackController.OnLiveCueChanged));                
            }
        }
       #endregion
    }
}
