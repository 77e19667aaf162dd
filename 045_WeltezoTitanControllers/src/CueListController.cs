/*
 * Exposes cue list playbacks to the menu system. It publishes the connection state and the live
 * and next cue as menu properties. It turns menu actions into calls on the live playback or cue
 * library, passing the output stream and this session's client id: play, flash, resume, and
 * moving, stepping back or resetting the next cue. Most actions first cast the handle to
 * CueListHandle and quietly do nothing for any other handle type. Move-in-dark events are
 * subscribed through one shared filter and passed item by item through LiveUpdate into
 * ProcessMoveInDarkProgress, which updates the stored per-playback state.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Clients;
using Weltezo.Acw.Titan.Playbacks.Events;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.General.ExceptionHandling;
using System.Diagnostics;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Menu properties on this provider are addressed with the "CueLists." prefix, as in the
    /// "CueLists.Paused" and "CueLists.LiveCueNumber" names used below.
    /// </summary>
    [MenuProvider("CueLists", DefaultHandle = "playbackHandle")]
    public class CueListController : SteppedPlaybackController
    {

        #region Properties

        /// <summary>
        /// Backs PlaybackConnected; the getter reads this value directly.
        /// </summary>
        [MenuProperty("CueListConnected", false)]
        private readonly MenuProperty<bool> cueListConnected = new MenuProperty<bool>(false);

        /// <summary>
        /// Read by the PlaybackPaused getter, but the setter does not write this field and goes
        /// through the menu provider instead.
        /// </summary>
        [MenuProperty("Paused", false)]
        private readonly MenuProperty<bool> chasePaused = new MenuProperty<bool>(false);

        [MenuProperty("ConnectedHandle", false)]
        private readonly MenuProperty<Handle> connectedHandle = new MenuProperty<Handle>(null);

        [MenuProperty("LiveCueHandle", false)]
        private readonly MenuProperty<Handle> liveCueHandle = new MenuProperty<Handle>(null);

        /// <summary>
        /// Starts at -1 before any cue number has been published.
        /// </summary>
        [MenuProperty("LiveCueNumber", false)]
        private readonly MenuProperty<float> liveCueNumber = new MenuProperty<float>(-1);

        [MenuProperty("NextCueHandle", false)]
        private readonly MenuProperty<Handle> nextCueHandle = new MenuProperty<Handle>(null);

        [MenuProperty("NextCueNumber", false)]
        private readonly MenuProperty<float> nextCueNumber = new MenuProperty<float>(-1);

        #endregion
        #region Local Variables

        /// <summary>
        /// A single filter is shared by every playback; register and deregister add or remove a
        /// Titan id and resubmit this same filter object.
        /// </summary>
        PlaybackCueMoveInDarkEventFilter cueEventFilter = new PlaybackCueMoveInDarkEventFilter();

        #endregion
        #region Constructor

        /// <summary>
        /// Registers with the menu provider before resetting the properties, so the reset values
        /// are set on an already registered provider.
        /// </summary>
        public CueListController(PlaybackController playbackController, HandleController handleController, PlaybackCueController cueController)
            : base(playbackController, handleController, cueController)
        {
            RegisterInterfaces();
            RefreshProperties();
        }

        #endregion

        #region Interface Methods

        public override void RegisterInterfaces()
        {
            // Makes the controller itself reachable as a property, as well as registering it as a
            // provider of menu actions and properties.
            Provider.RegisterProperty("CueLists.Controller", this);
            Provider.RegisterProvider(this);
        }

        /// <summary>
        /// Clears the live cue and both handles before the base refresh runs.
        /// </summary>
        protected override void RefreshProperties()
        {
            LiveCue = 0;
            LiveCueHandle = null;
            ConnectedHandle = null;

            base.RefreshProperties();
        }

        #endregion

        protected override bool PlaybackConnected
        {
            get { return cueListConnected.Value; }
            set
            {
                cueListConnected.Value = value;

                // Each change to the connection flag copies the base class's connected handle into
                // the published ConnectedHandle, which becomes null if no playback is connected.
                ConnectedHandle = ConnectedPlaybackHandle;
            }
        }

        protected override bool PlaybackPaused
        {
            get { return chasePaused.Value; }
            // The write goes through the provider with owner credentials, so the value reaches
            // chasePaused and the getter only via the menu property system and not directly here.
            set { Provider.BeginSetProperty("CueLists.Paused", value, MenuPropertyAuthorCredentials.Owner); }
        }

        #region Public Properties

        public Handle ConnectedHandle
        {
            get { return connectedHandle.Value; }
            set { connectedHandle.Value = value; }
        }

        public Handle LiveCueHandle
        {
            get { return liveCueHandle.Value; }
            set { liveCueHandle.Value = value; }
        }

        public float LiveCueNumber
        {
            get { return liveCueNumber.Value; }
            set { liveCueNumber.Value = value; }
        }

        public Handle NextCueHandle
        {
            get { return nextCueHandle.Value; }
            set { nextCueHandle.Value = value; }
        }

        public float NextCueNumber
        {
            get { return nextCueNumber.Value; }
            set { nextCueNumber.Value = value; }
        }

        #endregion
        #region Playback Events

        protected override void InitaliseCallbackInterface(INotifyPlaybackEventsEvents callbackInterface)
        {
            callbackInterface.MoveInDarkFired += OnMoveInDarkFired;
        }

        protected override void DisposeCallbackInterface(INotifyPlaybackEventsEvents callbackInterface)
        {
            callbackInterface.MoveInDarkFired -= OnMoveInDarkFired;
        }

        #endregion
        #region Playback State Info

        /// <summary>
        /// Gives null when nothing is connected or the stored info is not a CueListStateInfo.
        /// </summary>
        public CueListStateInfo ConnectedCueListInfo { get { return ConnectedPlaybackInfo as CueListStateInfo; } }

        public CueListStateInfo GetCueListInfo(CueListHandle listHandle)
        {
            // A null handle gives null without a lookup.
            return listHandle != null ? GetInfoItem(listHandle.PlaybackId) as CueListStateInfo:null;
        }

        public CueListStateInfo GetInfo(int playbackId)
        {
            return GetInfoItem(playbackId) as CueListStateInfo;
        }

        protected override StateInfo CreateInfoItem()
        {
            return new CueListStateInfo();
        }

        /// <summary>
        /// The hard cast is covered for items built by CreateInfoItem, which always makes a
        /// CueListStateInfo.
        /// </summary>
        protected override void FillInSpecificInfo(PlaybackStateInfo playbackInfo, int id)
        {
            var chaseInfo = (CueListStateInfo)playbackInfo;

            // CueListInfo ends up null if the general playback information is not cue list
            // information.
            chaseInfo.CueListInfo = chaseInfo.PlaybackInfo as PlaybackCueListInformation;
        }

        #endregion
        #region XML Imports / Exports

        public override string XmlNodeName
        {
            get { return "cueListController"; }
        }

        #endregion

        #region Interface Methods

        /// <summary>
        /// The base handling runs first, then the number is published, then the matching cue handle
        /// is looked up for the connected playback. With no connected playback the handle is
        /// cleared.
        /// </summary>
        protected override void OnLiveCueChanged()
        {
            base.OnLiveCueChanged();

            SetCueNumberProperty("CueLists.LiveCueNumber", LiveCue);

            if (ConnectedPlaybackHandle != null)
            {
                LiveCueHandle = playbackController.CueController.GetHandle(ConnectedPlaybackHandle.PlaybackId, LiveCue);
            }
            else
            {
                LiveCueHandle = null;
            }
        }

        /// <summary>
        /// Mirrors OnLiveCueChanged for the next cue: publish the number, then resolve or clear the
        /// handle.
        /// </summary>
        protected override void OnNextCueChanged()
        {
            base.OnNextCueChanged();

            SetCueNumberProperty("CueLists.NextCueNumber", NextCue);

            if (ConnectedPlaybackHandle != null)
            {
                NextCueHandle = playbackController.CueController.GetHandle(ConnectedPlaybackHandle.PlaybackId, NextCue);
            }
            else
            {
                NextCueHandle = null;
            }
        }

        /// <summary>
        /// With flash set, the playback is activated only on the first press, while Flashed is
        /// still false, so repeated presses do not activate it again. It is flashed on with a
        /// release time of 0 and its handle is held. With flash cleared, it is flashed off using
        /// the master release time in seconds.
        /// </summary>
        [MenuAction("FlashAndGo", null)]
        public void FlashAndGo(Handle handle, bool flash, bool withTimes)
        {
            var cueListHandle = handle as CueListHandle;

            if (cueListHandle != null)
            {
                // AlwaysLPC is always set; crossfading is added only when withTimes is true.
                AcwFlashOptions opts = AcwFlashOptions.AlwaysLPC;
                if (withTimes)
                {
                    opts |= AcwFlashOptions.ShouldCrossfade;
                }

                if (flash)
                {
                    if (!cueListHandle.Flashed)
                    {
                        playbackController.OnPlaybackActivated(cueListHandle, true);
                    }

                    cueListHandle.Flashed = true;
                    playbackController.TitanCueLibrary.FlashPlayback(cueListHandle.PlaybackId, true, opts, 0, playbackController.ReleaseToHome,
                                                                     playbackController.GlobalReleaseMask.AcwAttributeMask, Session.ClientId,
                                                                     playbackController.Programmers.ABOutputStream);

                    playbackController.Handles.HoldHandle(cueListHandle);
                }
                else
                {
                    cueListHandle.Flashed = false;
                    playbackController.TitanCueLibrary.FlashPlayback(cueListHandle.PlaybackId, false, opts,
                                                                     playbackController.MasterReleaseTime.TotalSeconds,
                                                                     playbackController.ReleaseToHome,
                                                                     playbackController.GlobalReleaseMask.AcwAttributeMask, Session.ClientId,
                                                                     playbackController.Programmers.ABOutputStream);
                }
            }
        }

        [MenuAction("Play", typeof(ItemHandleHandler), null, true)]
        public override void PlayPlayback(Handle handle)
        {
            // Plays with a time of -1, and this value is passed on unchanged to LivePlayback.Play.
            PlayPlaybackWithTime(handle, -1);
        }

        [MenuAction("PlayWithTime", typeof(ItemHandleFloatHandler))]
        public void PlayPlaybackWithTime(Handle handle, float time)
        {
            var cueListHandle = handle as CueListHandle;

            if (cueListHandle != null)
            {
                if (!cueListHandle.Active)
                {
                    OnActivatePlayback(handle);
                }

                if (GetCueListInfo(cueListHandle) != null)
                {
                    LivePlayback.Play(cueListHandle.PlaybackId, time, playbackController.Programmers.ABOutputStream, this.Session.ClientId);
                    OnCueListGo(handle);
                }
            }
        }

        [MenuAction("Resume", typeof(ItemHandleFloatHandler))]
        public void Resume(Handle handle, float time)
        {
            var cueListHandle = handle as CueListHandle;

            if (cueListHandle != null)
            {
                LivePlayback.Play(cueListHandle.PlaybackId, time, playbackController.Programmers.ABOutputStream, this.Session.ClientId);
            }
        }

        public event EventHandler<HandleEventArgs> CueListGo;
        /// <summary>
        /// The null check avoids invoking the event when it has no subscribers.
        /// </summary>
        void OnCueListGo(Handle handle)
        {
            if (CueListGo != null)
            {
                CueListGo(this, new HandleEventArgs(handle));
            }
        }

        public event EventHandler<HandleEventArgs> PlaybackActivated;
        void OnActivatePlayback(Handle handle)
        {
            if (PlaybackActivated != null)
            {
                PlaybackActivated(this, new HandleEventArgs(handle));
            }
        }
        
        [MenuAction("AdvanceNextStep", typeof(ItemHandleHandler), null)]
        public void AdvanceNextStep(Handle handle)
        {
            var cueListHandle = handle as CueListHandle;

            if (cueListHandle != null)
            {
                CueListStateInfo info = GetCueListInfo(cueListHandle);
                if (info != null)
                {
                    var cueId = CueLibrary.GetNextCueIdToAdvanceTo(info.PlaybackInfo.Id, false, info.ContextStream);
                    if (cueId != -1)
                        LivePlayback.SetNextCue(cueListHandle.PlaybackId, cueId, playbackController.Programmers.ABOutputStream, this.Session.ClientId);
                }
            }
        }
        
        [MenuAction("DecrementNextStep", typeof(ItemHandleHandler), null)]
        public void DecrementNextStep(Handle handle)
        {
            var cueListHandle = handle as CueListHandle;

            if (cueListHandle != null)
            {
                CueListStateInfo info = GetCueListInfo(cueListHandle);
                if (info != null)
                {
                    var cueId = CueLibrary.GetNextCueIdToAdvanceTo(info.PlaybackInfo.Id, true, info.ContextStream);
                    if (cueId != -1)
                        LivePlayback.SetNextCue(cueListHandle.PlaybackId, cueId, playbackController.Programmers.ABOutputStream, this.Session.ClientId);
                }
            }
        }

        [MenuAction("ResetNextStep")]
        public void ResetNextStep(Handle handle)
        {
            var cueListHandle = handle as CueListHandle;

            if (cueListHandle != null)
            {
                // This reads the handle's own Info and does not look it up through GetCueListInfo.
                CueListStateInfo info = cueListHandle.Info;
                if (info != null)
                {
                    var liveStep = info.LivePlaybackInfo.LiveCue;
                    var nextStep = 0;

                    if (info.LivePlaybackInfo.LiveCue > 0)
                    {
                        // If the live cue is not in the list, IndexOf returns -1 and newIndex is
                        // 0, so neither branch runs and nextStep stays 0.
                        var liveStepIndex = info.PlaybackInfo.Cues.IndexOf(liveStep);

                        var newIndex = liveStepIndex + 1;

                        if (newIndex == info.PlaybackInfo.Cues.Count)
                        {
                            nextStep = info.PlaybackInfo.Cues.FirstOrDefault();
                        }
                        else if (newIndex > 0)
                        {
                            nextStep = info.PlaybackInfo.Cues[newIndex];
                        }
                    }
                    else
                    {
                        nextStep = info.PlaybackInfo.Cues.FirstOrDefault();
                    }

                    // A nextStep of 0 means no target, for example with an empty cue list where
                    // FirstOrDefault gives 0, so no call is made.
                    if (nextStep != 0)
                    {
                        LivePlayback.SetNextCue(cueListHandle.PlaybackId, nextStep, playbackController.Programmers.ABOutputStream, this.Session.ClientId);
                    }
                }
            }
        }

        [MenuAction("IncrementWheelParameter", typeof(IntHandler))]
        public void IncrementWheelParameter(int wheelIndex)
        {
            if (wheelIndex == 0)
            {
                AdvanceNextStep(ConnectedPlaybackHandle);
            }
        }

        [MenuAction("DecrementWheelParameter", typeof(IntHandler))]
        public void DecrementWheelParameter(int wheelIndex)
        {
            if (wheelIndex == 0)
            {
                DecrementNextStep(ConnectedPlaybackHandle);
            }
        }
        #endregion

        /// <summary>
        /// Returns early when the event has no info or no items. Each item is passed to LiveUpdate,
        /// keyed by its Key, with ProcessMoveInDarkProgress as the callback. An exception ends the
        /// loop, so later items are skipped, and it is logged as an error.
        /// </summary>
        public void OnMoveInDarkFired(object sender, MoveInDarkFiredEventArgs e)
        {
            var moveInDarkInfo = e.MoveInDarkInfo;

            if (moveInDarkInfo == null || moveInDarkInfo.Items == null)
            {
                return;
            }

            try
            {
                foreach (var print in moveInDarkInfo.Items)
                {
                    LiveUpdate(print.Key, new Action<LivePlayBackCueInformation>(ProcessMoveInDarkProgress), print);
                }
            }
            catch (Exception e2)
            {
                ExceptionManager.LogException(e2, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Updates the live cue only for playbacks whose stored info is stepped playback info;
        /// unknown ids and other info types are ignored. Exceptions are logged as critical and not
        /// rethrown.
        /// </summary>
        void ProcessMoveInDarkProgress(LivePlayBackCueInformation info)
        {
            try
            {
                StateInfo playbackInfo;

                if (TryGetInfoItem(info.PlaybackId, out playbackInfo) && playbackInfo is SteppedPlaybackStateInfo)
                {
                    var chaseInfo = playbackInfo as SteppedPlaybackStateInfo;

                    chaseInfo.OnLiveCueUpdated(info);
                }
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e, TraceEventType.Critical);
            }

        }

        /// <summary>
        /// This function allows us to register callbacks for when the move is in with the titan interface for a given playback.
        /// </summary>
        /// <param name="handle">the playback handle to register for.</param>
        public void RegisterMoveInDarkNotification(PlaybackHandle handle)
        {
            try
            {
                // The id is added to the shared filter, and then the whole filter is subscribed
                // again for this client. A null handle or session shows up as a
                // NullReferenceException, which is logged and swallowed like communication
                // failures.
                cueEventFilter.Subscribe(handle.TitanId);
                TitanPlaybackEvents.Subscribe(PlaybackEvents.MoveInDarkFired, cueEventFilter, Session.ClientId.ClientId, false);
            }
            catch (CommunicationException e)
            {
                ExceptionManager.LogException(e, TraceEventType.Error);
            }
            catch (NullReferenceException e)
            {
                ExceptionManager.LogException(e, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Deregisters the callback for a move in dark.
        /// </summary>
        /// <param name="handle">the playback to unregister for.</param>
        public void DeRegisterMoveInDarkNotification(PlaybackHandle handle)
        {
            try
            {
                // After the id is removed, the reduced filter is passed to the same Subscribe call
                // used when registering.
                cueEventFilter.Unsubscribe(handle.TitanId);
                TitanPlaybackEvents.Subscribe(PlaybackEvents.MoveInDarkFired, cueEventFilter, Session.ClientId.ClientId, false);
            }
            catch (CommunicationException e)
            {
                ExceptionManager.LogException(e, TraceEventType.Error);
            }
            catch (NullReferenceException e)
            {
                ExceptionManager.LogException(e, TraceEventType.Error);
            }
        }

        /// <summary>
        /// After the base connection handling, the shared filter is subscribed on the new session's
        /// event interface, so ids already in the filter apply there too. Only communication
        /// failures are caught here.
        /// </summary>
        protected override void onSessionConnected(IPlaybackEvents playbackevents)
        {
            try
            {
                base.onSessionConnected(playbackevents);
                playbackevents.Subscribe(PlaybackEvents.MoveInDarkFired, cueEventFilter, Session.ClientId.ClientId, false);
            }
            catch (CommunicationException e)
            {
                ExceptionManager.LogException(e, TraceEventType.Error);
            }
        }
    }
}
