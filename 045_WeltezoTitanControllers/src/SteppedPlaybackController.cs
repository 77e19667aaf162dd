/*
 * Tracks one connected stepped playback and mirrors its live cue, next cue, progress, fade timing
 * and state into local properties, raising events when these change. ConnectPlaybackHandle stores
 * the handle and then sets ConnectedPlaybackId. That setter checks the id against the cue library,
 * reads the live state through the handle, registers for info updates and subscribes to the
 * playback's info object; setting -1 undoes all of this. Info events then refresh the mirrored
 * values under controllerLock and raise ParameterChanged. Menu actions send playback commands to
 * LivePlayback for a given handle. Releasing the connected handle other than by a move, a
 * not-found playback, or Reset all disconnect.
 */
namespace Weltezo.Titan.Controllers
{
    using Acw.Titan;
    using Controllers.Handles;
    using Controllers.Handles.Custom;
    using Controllers.Info;
    using Controllers.Playbacks;
    using Menus;
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;

    /// <summary>
    /// Callbacks are not posted to a captured synchronization context, so handlers can run on
    /// worker threads. For that reason the connection state is guarded by controllerLock.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public abstract class SteppedPlaybackController : PlaybackInfoController
    {
        private readonly HandleController handleController;
        /// <summary>
        /// -1 means not connected. Connected is true for any value of 0 or more.
        /// </summary>
        private int connectedPlaybackId = -1;
        private int liveCue;
        /// <summary>
        /// Position of the live cue in the connected playback's cue list, or -1 when there is no
        /// live cue, no playback info, or no connection.
        /// </summary>
        private int liveStepIndex = -1;
        private int nextCue = -1;
        /// <summary>
        /// Position of the next cue in the connected playback's cue list, or -1, kept by the
        /// NextCue setter in the same way as the live step index.
        /// </summary>
        private int nextStepIndex = -1;
        private SteppedPlaybackStateInfo connectedPlaybackInfo;
        private LivePlaybackStates connectedPlaybackState;
        private float cueProgress;
        private float currentFadePosition;
        private float currentFadeDuration;
        private SteppedPlaybackHandle connectedPlaybackHandle;

        /// <summary>
        /// Guards the connected id, the handle and the values copied from info events. Monitor
        /// locks are reentrant, so setters that lock again while it is already held on the same
        /// thread do not block.
        /// </summary>
        protected object controllerLock = new object();
        public LiveCueState ConnectedPlaybackLiveCueState { get; protected set; } = LiveCueState.None;

        /// <summary>
        /// The HandleReleased subscription lets the controller disconnect when the handle it is
        /// connected through is released.
        /// </summary>
        public SteppedPlaybackController(PlaybackController playbackController, HandleController handleController, PlaybackCueController cueController)
            : base(playbackController, cueController)
        {
            this.handleController = handleController;
            this.handleController.HandleReleased += this.handleController_HandleReleased;
        }

        /// <summary>
        /// After the base refresh, both abstract flags are forced to false, whatever the connection
        /// state.
        /// </summary>
        protected override void RefreshProperties()
        {
            base.RefreshProperties();
            this.PlaybackPaused = false;
            this.PlaybackConnected = false;
        }

        public event EventHandler ConnectedPlaybackChanged;

        public event EventHandler ConnectedPlaybackCueCollectionChanged;

        public event EventHandler ParameterChanged;

        public bool Connected
        {
            get
            {
                return this.connectedPlaybackId >= 0;
            }
        }

        public int ConnectedPlaybackId
        {
            get
            {
                return this.connectedPlaybackId;
            }

            set
            {
                bool connectedPlaybackChanged = false;
                LivePlaybackInformation liveInfo = null;
                // A missing cue library or an id the library does not know is turned into -1, so
                // the set acts as a disconnect. For example, setting 7 when playback 7 does not
                // exist disconnects.
                if (this.CueLibrary == null || (value != -1 && !this.CueLibrary.PlaybackExists(value)))
                {
                    value = -1;
                }

                // The live state is read before taking the lock, through the handle already
                // stored. This is why ConnectPlaybackHandle assigns the handle before the id.
                // Without a handle or its Info, liveInfo stays null and the else branch below
                // runs.
                if (value >= 0)
                {
                    SteppedPlaybackHandle handle = this.ConnectedPlaybackHandle;
                    if (handle != null)
                    {
                        SteppedPlaybackStateInfo info = handle.Info;
                        if (info != null)
                        {
                            liveInfo = LivePlayback.LiveState(value, info.ContextStream);
                        }
                    }
                }

                lock (this.controllerLock)
                {
                    // Setting the current id again does nothing and raises no event.
                    if (this.connectedPlaybackId != value)
                    {
                        // The old playback gets its disconnect hook and is deregistered while its
                        // id is still current.
                        if (this.connectedPlaybackId >= 0)
                        {
                            this.ConnectedPlaybackDisconnected();
                            this.DeRegisterInfoClient(this, this.connectedPlaybackId);
                        }

                        // The id is stored before the LiveCue and NextCue setters run, because
                        // those setters return early when not Connected.
                        this.connectedPlaybackId = value;
                        connectedPlaybackChanged = true;

                        if (this.connectedPlaybackId >= 0 && liveInfo != null)
                        {
                            this.LiveCue = liveInfo.LiveCue;
                            this.NextCue = liveInfo.NextCue;
                            this.CueProgress = liveInfo.CueProgress;
                            this.ConnectedPlaybackState = liveInfo.State;
                            this.ConnectedPlaybackLiveCueState = liveInfo.MultipleCuesLiveCueState;
                            this.ConnectedPlaybackConnected(this.connectedPlaybackId);
                            this.RegisterInfoClient(this, this.connectedPlaybackId);
                            // Assigning ConnectedPlaybackInfo moves the info event subscriptions
                            // onto the new info object.
                            this.ConnectedPlaybackInfo = this.GetInfo(this.connectedPlaybackId) as SteppedPlaybackStateInfo;
                        }
                        else
                        {
                            // Reached both on disconnect and when a valid id arrives with no live
                            // state. In the second case the id is kept but the info and handle are
                            // cleared.
                            this.ConnectedPlaybackInfo = null;
                            this.ConnectedPlaybackHandle = null;
                        }

                        this.PlaybackConnected = this.Connected;
                    }
                }

                // Listeners are called outside the lock, after all connection fields are
                // consistent.
                if (connectedPlaybackChanged && this.ConnectedPlaybackChanged != null)
                {
                    this.ConnectedPlaybackChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Handles CueCollectionUpdated from the connected info object and passes on the original
        /// sender unchanged.
        /// </summary>
        private void ConnectedPlaybackInfo_CueCollectionUpdated(object sender, EventArgs e)
        {
            if (this.ConnectedPlaybackCueCollectionChanged != null)
            {
                // forward event to local listeners
                this.ConnectedPlaybackCueCollectionChanged(sender, e);
            }
        }

        /// <summary>
        /// Called under controllerLock with the outgoing id still set, just before it is
        /// deregistered.
        /// </summary>
        protected virtual void ConnectedPlaybackDisconnected()
        {
        }

        /// <summary>
        /// Called under controllerLock after the live values are copied and before info
        /// registration.
        /// </summary>
        protected virtual void ConnectedPlaybackConnected(int playbackId)
        {
        }

        /// <summary>
        /// Handles both SelfUpdated and LivePlaybackInfoUpdated. The direct cast throws if the info
        /// is not a SteppedPlaybackStateInfo.
        /// </summary>
        private void ConnectedPlaybackInfo_InfoUpdated(object sender, EventArgs e)
        {
            lock (this.controllerLock)
            {
                if (this.Connected)
                {
                    SteppedPlaybackStateInfo connectedPlaybackInfo = (SteppedPlaybackStateInfo)this.GetInfo(this.ConnectedPlaybackId);
                    this.LiveCue = connectedPlaybackInfo.LivePlaybackInfo.LiveCue;
                    this.NextCue = connectedPlaybackInfo.LivePlaybackInfo.NextCue;
                    this.CueProgress = connectedPlaybackInfo.LivePlaybackInfo.CueProgress;
                    // Fade position and duration arrive as TimeSpan values and are stored as
                    // seconds in float.
                    this.CurrentFadePosition = (float)connectedPlaybackInfo.LivePlaybackInfo.FadePosition.TotalSeconds;
                    this.CurrentFadeDuration = (float)connectedPlaybackInfo.LivePlaybackInfo.FadeDuration.TotalSeconds;
                    this.ConnectedPlaybackState = connectedPlaybackInfo.LivePlaybackInfo.State;
                    this.ConnectedPlaybackLiveCueState = connectedPlaybackInfo.LivePlaybackInfo.MultipleCuesLiveCueState;
                }
            }

            // Raised after the lock is released, including when the playback is no longer
            // connected.
            this.OnParameterChanged();
        }

        public int LiveStepIndex
        {
            get
            {
                return this.liveStepIndex;
            }
        }

        public int LiveCue
        {
            get
            {
                return this.liveCue;
            }

            set
            {
                // The value is stored even while disconnected. In that case the early return skips
                // both the step-index update and OnLiveCueChanged.
                bool changed = (this.liveCue != value);
                this.liveCue = value;

                int connectedPlaybackId;
                lock (this.controllerLock)
                {
                    if (!this.Connected)
                    {
                        return;
                    }

                    connectedPlaybackId = this.ConnectedPlaybackId;
                }

                // A negative cue id resets the index. Otherwise the index is the cue id's position
                // in PlaybackInfo.Cues; for example, cues [10, 12, 15] with live cue 12 give index
                // 1, and an absent id gives -1.
                if (this.liveCue >= 0 && this.Connected)
                {
                    try
                    {
                        SteppedPlaybackStateInfo info = this.GetInfo(connectedPlaybackId) as SteppedPlaybackStateInfo;
                        if (info != null && info.PlaybackInfo != null)
                        {
                            this.liveStepIndex = info.PlaybackInfo.Cues.IndexOf(this.liveCue);
                        }
                        else
                        {
                            this.liveStepIndex = -1;
                        }
                    }
                    catch (FaultException<TitanPlaybackNotFoundException>)
                    {
                        // A not-found fault from the info lookup disconnects the playback.
                        // OnLiveCueChanged still runs afterwards if the value changed.
                        this.DisconnectPlayback();
                    }
                }
                else
                {
                    this.liveStepIndex = -1;
                }

                if (changed)
                {
                    this.OnLiveCueChanged();
                }
            }
        }

        protected virtual void OnLiveCueChanged()
        {
        }

        public int NextStepIndex
        {
            get
            {
                return this.nextStepIndex;
            }
        }

        public int NextCue
        {
            get
            {
                return this.nextCue;
            }

            set
            {
                // Follows the same steps as the LiveCue setter, except that any value of 0 or less
                // counts as "no next cue" and resets the index to -1.
                bool changed = (this.nextCue != value);
                this.nextCue = value;

                int connectedPlaybackId;
                lock (this.controllerLock)
                {
                    if (!this.Connected)
                    {
                        return;
                    }

                    connectedPlaybackId = this.ConnectedPlaybackId;
                }

                if (this.nextCue > 0 && this.Connected)
                {
                    try
                    {
                        SteppedPlaybackStateInfo info = this.GetInfo(connectedPlaybackId) as SteppedPlaybackStateInfo;
                        if (info != null && info.PlaybackInfo != null)
                        {
                            this.nextStepIndex = info.PlaybackInfo.Cues.IndexOf(this.nextCue);
                        }
                        else
                        {
                            this.nextStepIndex = -1;
                        }
                    }
                    catch (FaultException<TitanPlaybackNotFoundException>)
                    {
                        // A not-found fault disconnects, and OnNextCueChanged still runs if the
                        // value changed.
                        this.DisconnectPlayback();
                    }
                }
                else
                {
                    this.nextStepIndex = -1;
                }

                if (changed)
                {
                    this.OnNextCueChanged();
                }
            }
        }

        protected virtual void OnNextCueChanged()
        {
        }

        /// <summary>
        /// Converts a cue id into its cue number through CueIdMap and sends it to the provider
        /// under propertyName. An unknown id sends -1.0, and nothing is sent while disconnected
        /// because ConnectedPlaybackInfo is then null.
        /// </summary>
        protected void SetCueNumberProperty(string propertyName, int cueId)
        {
            SteppedPlaybackStateInfo connectedPlaybackInfo = this.ConnectedPlaybackInfo;
            if (connectedPlaybackInfo != null)
            {
                Dictionary<int, PlaybackCueInformation> cueIdMap = connectedPlaybackInfo.CueIdMap;
                PlaybackCueInformation cue = null;
                if (cueIdMap != null && cueIdMap.TryGetValue(cueId, out cue))
                {
                    this.Provider.BeginSetProperty(propertyName, cue.CueNumber);
                }
                else
                {
                    this.Provider.BeginSetProperty(propertyName, -1.0f);
                }
            }
        }

        public SteppedPlaybackStateInfo ConnectedPlaybackInfo
        {
            get
            {
                // Returns null whenever disconnected, even if the field still holds an object.
                return (this.Connected) ? this.connectedPlaybackInfo : null;
            }

            set
            {
                // Assigning the same object is a no-op, which avoids subscribing the handlers
                // twice. Otherwise all three handlers are detached from the old object before
                // being attached to the new one.
                if (this.connectedPlaybackInfo != value)
                {
                    if (this.connectedPlaybackInfo != null)
                    {
                        this.connectedPlaybackInfo.SelfUpdated -= this.ConnectedPlaybackInfo_InfoUpdated;
                        this.connectedPlaybackInfo.LivePlaybackInfoUpdated -= this.ConnectedPlaybackInfo_InfoUpdated;
                        this.connectedPlaybackInfo.CueCollectionUpdated -= this.ConnectedPlaybackInfo_CueCollectionUpdated;
                    }

                    this.connectedPlaybackInfo = value;
                    if (this.connectedPlaybackInfo != null)
                    {
                        this.connectedPlaybackInfo.SelfUpdated += this.ConnectedPlaybackInfo_InfoUpdated;
                        this.connectedPlaybackInfo.LivePlaybackInfoUpdated += this.ConnectedPlaybackInfo_InfoUpdated;
                        this.connectedPlaybackInfo.CueCollectionUpdated += this.ConnectedPlaybackInfo_CueCollectionUpdated;
                    }
                }
            }
        }

        /// <summary>
        /// A linear search for the first non-null cue whose Id matches. For example, cue ids [4, 9,
        /// 9] and cueId 9 give 1. A null list or no match gives -1.
        /// </summary>
        public int CueStepIndex(int playbackId, int cueId, List<PlaybackCueInformation> cues)
        {
            if (cues != null)
            {
                for (int i = 0; i < cues.Count; ++i)
                {
                    if (cues[i] != null && cues[i].Id == cueId)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        public LivePlaybackStates ConnectedPlaybackState
        {
            get
            {
                return this.connectedPlaybackState;
            }

            set
            {
                // Only the Paused state sets PlaybackPaused to true, and every other state clears
                // it. Repeating the current state skips the update.
                if (this.connectedPlaybackState != value)
                {
                    this.connectedPlaybackState = value;
                    switch (value)
                    {
                        case Acw.Titan.LivePlaybackStates.Paused:
                            this.PlaybackPaused = true;
                            break;
                        default:
                            this.PlaybackPaused = false;
                            break;
                    }
                }
            }
        }

        public float CueProgress
        {
            get
            {
                return this.cueProgress;
            }

            set
            {
                this.cueProgress = value;
            }
        }

        public float CurrentFadePosition
        {
            get
            {
                return this.currentFadePosition;
            }

            set
            {
                this.currentFadePosition = value;
            }
        }

        public float CurrentFadeDuration
        {
            get
            {
                return this.currentFadeDuration;
            }

            set
            {
                this.currentFadeDuration = value;
            }
        }

        /// <summary>
        /// Set false on refresh and set from Connected whenever the connected id changes.
        /// </summary>
        protected abstract bool PlaybackConnected { get; set; }

        /// <summary>
        /// Tracks whether the connected playback's state is Paused. PausePlayback reads it even for
        /// a handle that is not the connected one.
        /// </summary>
        protected abstract bool PlaybackPaused { get; set; }

        /// <summary>
        /// Locked because it is written by ConnectPlaybackHandle and the id setter and read from
        /// release events on other threads.
        /// </summary>
        public SteppedPlaybackHandle ConnectedPlaybackHandle
        {
            get
            {
                lock (this.controllerLock)
                {
                    return this.connectedPlaybackHandle;
                }
            }

            private set
            {
                lock (this.controllerLock)
                {
                    this.connectedPlaybackHandle = value;
                }
            }
        }

        private void handleController_HandleReleased(object sender, HandleReleasedEventArgs e)
        {
            // Handles are compared by reference. A release that is a move keeps the connection.
            if (e.Handle == this.ConnectedPlaybackHandle)
            {
                if (!e.IsMove)
                {
                    this.DisconnectPlayback();
                }
            }
        }

        public void ConnectPlayback(Handle handle)
        {
            this.ConnectPlaybackHandle(handle);
        }

        /// <summary>
        /// Handles that are not stepped playback handles are ignored. The handle is stored before
        /// the id because the id setter reads the live state through it.
        /// </summary>
        public virtual void ConnectPlaybackHandle(Handle handle)
        {
            SteppedPlaybackHandle playbackHandle = handle as SteppedPlaybackHandle;
            if (playbackHandle != null)
            {
                try
                {
                    this.ConnectedPlaybackHandle = playbackHandle;
                    this.ConnectedPlaybackId = playbackHandle.PlaybackId;
                }
                catch (FaultException<TitanPlaybackNotFoundException>)
                {
                    this.DisconnectPlayback();
                }
            }
        }

        public virtual void DisconnectPlayback()
        {
            // Clearing the id first removes the info subscriptions, clears the handle and raises
            // ConnectedPlaybackChanged. Setting Stopped then clears PlaybackPaused.
            this.ConnectedPlaybackId = -1;
            this.ConnectedPlaybackState = LivePlaybackStates.Stopped;
            this.ConnectedPlaybackLiveCueState = LiveCueState.None;
        }

        /// <summary>
        /// Passes goBackIfPaused as true, so pausing an already paused connected playback steps it
        /// back instead.
        /// </summary>
        [MenuAction("PauseChase", typeof(VoidHandler))]
        public void PauseConnectedPlayback()
        {
            if (this.Connected)
            {
                this.PausePlayback(this.ConnectedPlaybackHandle, true);
            }
        }

        [MenuAction("PlayChase", typeof(VoidHandler))]
        public virtual void PlayConnectedPlayback()
        {
            if (this.Connected)
            {
                this.PlayPlayback(this.ConnectedPlaybackHandle);
            }
        }

        [MenuAction("Play", typeof(ItemHandleHandler))]
        public virtual void PlayPlayback(Handle handle)
        {
            SteppedPlaybackHandle playbackHandle = handle as SteppedPlaybackHandle;
            if (playbackHandle != null)
            {
                LivePlayback.Play(playbackHandle.PlaybackId, -1f, this.playbackController.Programmers.ABOutputStream, this.Session.ClientId);
            }
        }

        [MenuAction("Pause")]
        public void PausePlayback(Handle handle, bool goBackIfPaused)
        {
            SteppedPlaybackHandle playbackHandle = handle as SteppedPlaybackHandle;
            if (playbackHandle == null)
            {
                return;
            }

            // The paused test uses this controller's connected state, not the state of the handle
            // passed in. While a live link is loading, the pending link is cancelled and no step
            // back happens.
            if (goBackIfPaused && this.PlaybackPaused)
            {
                if (this.GetLiveCueState(playbackHandle) == LiveCueState.LiveLinkLoading)
                {
                    // Don't pause the cue when we're holding on live link pending.
                    LivePlayback.CancelLiveLinkPending(playbackHandle.PlaybackId, this.playbackController.Programmers.ABOutputStream, this.Session.ClientId);
                    return;
                }

                this.GoBack(playbackHandle);
            }
            else
            {
                LivePlayback.Pause(playbackHandle.PlaybackId, this.playbackController.Programmers.ABOutputStream, this.Session.ClientId);
            }
        }

        public LiveCueState GetLiveCueState(SteppedPlaybackHandle playback)
        {
            // Requires the handle, its Info and its LivePlaybackInfo to be non-null.
            return playback.Info.LivePlaybackInfo.MultipleCuesLiveCueState;
        }


        [MenuAction("Review", typeof(ItemHandleHandler))]
        public virtual void ReviewLiveCue(Handle handle)
        {
            SteppedPlaybackHandle playbackHandle = handle as SteppedPlaybackHandle;
            if (playbackHandle != null)
            {
                LivePlayback.ReviewLivePlaybackCue(playbackHandle.PlaybackId, this.playbackController.Programmers.ABOutputStream, this.Session.ClientId);
            }
        }

        [MenuAction("SnapBack", typeof(ItemHandleHandler))]
        public virtual void SnapBack(Handle handle)
        {
            SteppedPlaybackHandle playbackHandle = handle as SteppedPlaybackHandle;
            if (playbackHandle != null)
            {
                LivePlayback.SnapBack(playbackHandle.PlaybackId, this.playbackController.Programmers.ABOutputStream, this.Session.ClientId);
            }
        }

        [MenuAction("GoBack", typeof(ItemHandleHandler))]
        public virtual void GoBack(Handle handle)
        {
            SteppedPlaybackHandle playbackHandle = handle as SteppedPlaybackHandle;
            if (playbackHandle != null)
            {
                LivePlayback.GoBackToPlaybackPreviousCue(playbackHandle.PlaybackId, this.playbackController.Programmers.ABOutputStream, this.Session.ClientId);
            }
        }

        [MenuAction("CutNextCueToLive", typeof(ItemHandleHandler))]
        public void CutNextStepToLive(Handle handle)
        {
            SteppedPlaybackHandle playbackHandle = handle as SteppedPlaybackHandle;
            if (playbackHandle != null)
            {
                LivePlayback.SnapNext(playbackHandle.PlaybackId, this.playbackController.Programmers.ABOutputStream, this.Session.ClientId);
            }
        }

        [MenuAction("SetNextCue", typeof(ItemHandleFloatHandler))]
        public void SetNextStep(Handle handle, float stepNumber)
        {
            this.TrySetNextStep(handle, stepNumber);
        }

        /// <summary>
        /// The float step number is looked up in CueNumberMap to find the cue id that is sent as
        /// the next cue. For example, step 2.5 selects the cue numbered 2.5. It returns false for a
        /// non-stepped handle, missing info or an unknown number.
        /// </summary>
        public bool TrySetNextStep(Handle handle, float stepNumber)
        {
            SteppedPlaybackHandle playbackHandle = handle as SteppedPlaybackHandle;
            if (playbackHandle != null)
            {
                SteppedPlaybackStateInfo info = playbackHandle.Info;
                PlaybackCueInformation cue;
                if (info != null && info.CueNumberMap.TryGetValue(stepNumber, out cue))
                {
                    LivePlayback.SetNextCue(playbackHandle.PlaybackId, cue.Id, this.playbackController.Programmers.ABOutputStream, this.Session.ClientId);
                    return true;
                }
            }

            return false;
        }

        [MenuAction("NextStep", typeof(ItemHandleHandler), null, true)]
        public void NextStep(Handle handle)
        {
            SteppedPlaybackHandle playbackHandle = handle as SteppedPlaybackHandle;
            if (playbackHandle != null)
            {
                LivePlayback.FireNextCue(playbackHandle.PlaybackId, this.playbackController.Programmers.ABOutputStream, this.Session.ClientId);
            }
        }

        public void OnParameterChanged()
        {
            if (this.ParameterChanged != null)
            {
                this.ParameterChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Stores the live cue's position in the info's cue list before the base update runs.
        /// </summary>
        protected override void UpdateInfoItemLivePlaybackInfo(PlaybackStateInfo info, LivePlaybackInformation playbackState)
        {
            ((SteppedPlaybackStateInfo)info).CurrentStepIndex = this.CueStepIndex(playbackState.Id, playbackState.LiveCue, info.Cues);
            base.UpdateInfoItemLivePlaybackInfo(info, playbackState);
        }

        /// <summary>
        /// The base handling runs first. The controller disconnects only when the missing playback
        /// is the connected one.
        /// </summary>
        public override void PlaybackNotFound(int id)
        {
            base.PlaybackNotFound(id);

            if (id == this.ConnectedPlaybackId)
            {
                this.DisconnectPlayback();
            }
        }

        /// <summary>
        /// Disconnecting first releases the connected info and handle before the base reset.
        /// RefreshProperties then clears the connected and paused flags.
        /// </summary>
        public override void Reset()
        {
            this.DisconnectPlayback();
            base.Reset();
            this.RefreshProperties();
        }
    }
}
