namespace Weltezo.Titan.Controllers
{
    using System;
    using System.Collections.Generic;
    using Weltezo.Acw.Titan;
    using Weltezo.Menus;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Info;
    using Weltezo.Titan.Controllers.Playbacks;

    /// <summary>
    /// Base class for controllers which show the details of and allow actions upon
    /// an individual handle.
    /// </summary>
    [System.ServiceModel.CallbackBehaviorAttribute(UseSynchronizationContext = false)]
    public abstract class SteppedPlaybackController : PlaybackInfoController
    {
        /// <summary>
        /// The handle selection controller to link to.
        /// </summary>
        private HandleController handleController;

        /// <summary>
        /// Locking variable to ensure thread safe access.
        /// </summary>
        protected object controllerLock = new object();

        /// <summary>
        /// Event raised when the connected playback changes.
        /// </summary>
        public event EventHandler ConnectedPlaybackChanged;

        /// <summary>
        /// Event raised when the cue collection of the controlled playback is updated.
        /// </summary>
        public event EventHandler ConnectedPlaybackCueCollectionChanged;

        /// <summary>
        /// Event raised when the parameter being shown by the controller has changed.
        /// </summary>
        public event EventHandler ParameterChanged;

        public SteppedPlaybackController(
            PlaybackController playbackController,
            HandleController handleController,
            PlaybackCueController cueController)
            : base(playbackController, cueController)
        {
            // The subscription to HandleReleased is never removed in this class, so the handle
            // controller keeps a reference to this controller.
            this.handleController = handleController;
            this.handleController.HandleReleased +=
                new EventHandler<HandleReleasedEventArgs>(this.handleController_HandleReleased);
        }

        /// <summary>
        /// Perform a refresh of the controllers properties.
        /// </summary>
        protected override void RefreshProperties()
        {
            // The two flags are cleared after the base refresh, so they are false whatever the
            // base set.
            base.RefreshProperties();
            this.PlaybackPaused    = false;
            this.PlaybackConnected = false;
        }

        /// <summary>
        /// Gets a value indicating whether this controller is connected to a stepped playback.
        /// </summary>
        public bool Connected
        {
            get
            {
                // -1 is the disconnected value. Any ID of 0 or above counts as connected.
                return this.connectedPlaybackId >= 0;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this controller is connected to a playback.
        /// </summary>
        protected abstract bool PlaybackConnected
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether the connected playback of this controller is paused.
        /// </summary>
        protected abstract bool PlaybackPaused
        {
            get;
            set;
        }

        /// <summary>
        /// The ID of the connected playback.
        /// </summary>
        private int connectedPlaybackId = -1;

        /// <summary>
        /// Gets or sets the ID of the connected playback.
        /// </summary>
        public int ConnectedPlaybackId
        {
            get
            {
                return this.connectedPlaybackId;
            }

            set
            {
                bool fireEvent = false;
                LivePlaybackInformation stateInfo = null;
                // A missing cue library or an unknown playback ID is turned into -1, so a bad ID
                // ends up as a disconnect rather than a link to nothing.
                if (this.CueLibrary == null || (value != -1 && !this.CueLibrary.PlaybackExists(value)))
                {
                    value = -1;
                }

                // The live state is fetched before the lock is taken, so the remote call does not
                // hold up other threads waiting on controllerLock. It relies on
                // ConnectedPlaybackHandle already being set, which is why ConnectPlaybackHandle
                // assigns the handle before the ID.
                if (value >= 0 && this.ConnectedPlaybackHandle != null)
                {
                    SteppedPlaybackStateInfo info = this.ConnectedPlaybackHandle.Info;
                    if (info != null)
                    {
                        stateInfo = LivePlayback.LiveState(value, info.ContextStream);
                    }
                }

                lock (this.controllerLock)
                {
                    // Setting the same ID again does nothing and raises no event.
                    if (this.connectedPlaybackId != value)
                    {
                        // The old playback's hooks run and its info client is deregistered while
                        // connectedPlaybackId still holds the old ID.
                        if (this.connectedPlaybackId >= 0)
                        {
                            ConnectedPlaybackDisconnected();
                            DeRegisterInfoClient(this, this.connectedPlaybackId);
                        }

                        this.connectedPlaybackId = value;
                        fireEvent = true;

                        // LiveCue and NextCue are assigned after the new ID is stored, because
                        // their setters return early unless Connected is true.
                        if (this.connectedPlaybackId >= 0 && stateInfo != null)
                        {
                            LiveCue               = stateInfo.LiveCue;
                            NextCue               = stateInfo.NextCue;
                            CueProgress           = stateInfo.CueProgress;
                            ConnectedPlaybackState = stateInfo.State;
                            // The connect hook runs and the info client is registered before the
                            // info is fetched, so GetInfo below finds an item for this ID.
                            ConnectedPlaybackConnected(this.connectedPlaybackId);
                            RegisterInfoClient(this, this.connectedPlaybackId);
                            ConnectedPlaybackInfo = GetInfo(this.connectedPlaybackId) as SteppedPlaybackStateInfo;
                        }
                        else
                        {
                            ConnectedPlaybackInfo = null;
                            // This setter takes controllerLock again, which works because Monitor
                            // locks are re-entrant on the same thread.
                            ConnectedPlaybackHandle = null;
                        }
                        PlaybackConnected     = Connected;
                    }
                }
                // The event is raised outside the lock so that handlers can call back into this
                // controller without holding controllerLock.
                if (fireEvent && this.ConnectedPlaybackChanged != null)
                {
                    this.ConnectedPlaybackChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Event handler of the connected playback info's cue collection updated event.
        /// Fires the ConnectedPlaybackCueCollectionChanged event.
        /// </summary>
        private void ConnectedPlaybackInfo_CueCollectionUpdated(object sender, EventArgs e)
        {
            if (this.ConnectedPlaybackCueCollectionChanged != null)
            {
                this.ConnectedPlaybackCueCollectionChanged(sender, e);
            }
        }

        /// <summary>
        /// Called when the connected playback is disconnected.
        /// </summary>
        protected virtual void ConnectedPlaybackDisconnected()
        {
        }

        /// <summary>
        /// Called when the connected playback is connected.
        /// </summary>
        /// <param name="playbackId">
        /// The ID of the playback which has been connected to.
        /// </param>
        protected virtual void ConnectedPlaybackConnected(int playbackId)
        {
        }

        /// <summary>
        /// Event handler for the connected info item's info updated event.
        /// </summary>
        private void ConnectedPlaybackInfo_InfoUpdated(object sender, EventArgs e)
        {
            // SelfUpdated can arrive on a service callback thread, because the class attribute
            // turns off the synchronization context. The lock keeps these assignments from
            // interleaving with a connect or disconnect.
            lock (this.controllerLock)
            {
                if (this.Connected)
                {
                    var info = (SteppedPlaybackStateInfo)this.GetInfo(ConnectedPlaybackId);

                    this.LiveCue                 = info.LivePlaybackInfo.LiveCue;
                    this.NextCue                 = info.LivePlaybackInfo.NextCue;
                    this.CueProgress             = info.LivePlaybackInfo.CueProgress;
                    // TimeSpan values are stored as seconds, so a fade of 1500 ms is stored as
                    // 1.5f.
                    this.CurrentFadePosition     = (float)info.LivePlaybackInfo.FadePosition.TotalSeconds;
                    this.CurrentFadeDuration     = (float)info.LivePlaybackInfo.FadeDuration.TotalSeconds;
                    this.ConnectedPlaybackState  = info.LivePlaybackInfo.State;
                }
            }
            // Raised outside the lock, and raised even when the controller is no longer connected.
            OnParameterChanged();
        }

        /// <summary>
        /// The live step index of this controller.
        /// -1 for no live cue.
        /// </summary>
        private int liveStepIndex = -1;

        /// <summary>
        /// Gets the live step index of this controller.
        /// -1 for no live cue.
        /// </summary>
        public int LiveStepIndex
        {
            get
            {
                return this.liveStepIndex;
            }
        }

        /// <summary>
        /// The live cue ID of this controller.
        /// </summary>
        private int liveCue;

        /// <summary>
        /// Gets or sets the live cue ID of this controller.
        /// </summary>
        public int LiveCue
        {
            get
            {
                return this.liveCue;
            }
            set
            {
                bool fireEvent = this.liveCue != value;
                // The new value is stored before the connection check. While disconnected, the
                // value is kept, but LiveStepIndex is not updated and OnLiveCueChanged is not
                // called.
                this.liveCue = value;

                int connectedPlaybackId;
                // The lock is held only long enough to snapshot the ID, so the GetInfo call below
                // runs unlocked.
                lock (this.controllerLock)
                {
                    if (!this.Connected)
                    {
                        return;
                    }
                    connectedPlaybackId = this.ConnectedPlaybackId;
                }
                if (this.liveCue >= 0 && this.Connected)
                {
                    try
                    {
                        SteppedPlaybackStateInfo info = this.GetInfo(connectedPlaybackId) as SteppedPlaybackStateInfo;
                        if (info != null && info.PlaybackInfo != null)
                        {
                            // The step index is the cue's position in the playback's cue list, or
                            // -1 if the cue is not in the list.
                            this.liveStepIndex = info.PlaybackInfo.Cues.IndexOf(this.liveCue);
                        }
                        else
                        {
                            this.liveStepIndex = -1;
                        }
                    }
                    catch (System.ServiceModel.FaultException<TitanPlaybackNotFoundException>)
                    {
                        // The playback has gone away on the server, so the link is dropped instead
                        // of keeping a stale ID.
                        this.DisconnectPlayback();
                    }
                }
                else
                {
                    this.liveStepIndex = -1;
                }

                if (fireEvent)
                {
                    OnLiveCueChanged();
                }
            }
        }

        /// <summary>
        /// Indicate to any listening clients that the live cue has changed.
        /// </summary>
        protected virtual void OnLiveCueChanged()
        {
        }

        /// <summary>
        /// The next step index of this controller.
        /// -1 for no next cue.
        /// </summary>
        private int nextStepIndex = -1;

        /// <summary>
        /// Gets the next step index of this controller.
        /// -1 for no next cue.
        /// </summary>
        public int NextStepIndex
        {
            get
            {
                return this.nextStepIndex;
            }
        }

        /// <summary>
        /// The next run cue ID.
        /// </summary>
        private int nextCue = -1;

        /// <summary>
        /// Gets or sets the next run cue ID.
        /// </summary>
        public int NextCue
        {
            get
            {
                return this.nextCue;
            }
            set
            {
                bool fireEvent = this.nextCue != value;
                // Stored before the connection check, in the same way as LiveCue, so NextStepIndex
                // and the change hook are skipped while disconnected.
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
                // A cue ID is looked up here only when it is greater than zero. Any other value
                // gives -1.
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
                    catch (System.ServiceModel.FaultException<TitanPlaybackNotFoundException>)
                    {
                        // A missing playback on the server drops the link, as in LiveCue.
                        this.DisconnectPlayback();
                    }
                }
                else
                {
                    this.nextStepIndex = -1;
                }

                if (fireEvent)
                {
                    this.OnNextCueChanged();
                }
            }
        }

        /// <summary>
        /// Indicate to any listening clients that the next cue has changed.
        /// </summary>
        protected virtual void OnNextCueChanged()
        {
        }

        /// <summary>
        /// Privte method to set the specified cue number property to the cue number of the cue with the
        /// specified ID as per the currently connected playback.
        /// </summary>
        /// <param name="propertyName">
        /// The name of the property to set.
        /// </param>
        /// <param name="cueId">
        /// The ID of the cue to set the property as the cue number of as per the currently connected playback.
        /// </param>
        protected void SetCueNumberProperty(string propertyName, int cueId)
        {
            SteppedPlaybackStateInfo info = this.ConnectedPlaybackInfo;
            // Nothing is sent while there is no connected info.
            if (info != null)
            {
                Dictionary<int, PlaybackCueInformation> cueIdMap = info.CueIdMap;
                PlaybackCueInformation cue = null;
                if (cueIdMap != null && cueIdMap.TryGetValue(cueId, out cue))
                {
                    // The property is set to the cue's number as shown to the user, not to its ID.
                    this.Provider.BeginSetProperty(propertyName, cue.CueNumber);
                }
                else
                {
                    // -1f tells the provider that the ID does not map to any cue in the connected
                    // playback.
                    this.Provider.BeginSetProperty(propertyName, -1f);
                }
            }
        }

        /// <summary>
        /// The connected stepped playback info of this controller.
        /// </summary>
        private SteppedPlaybackStateInfo connectedPlaybackInfo;

        /// <summary>
        /// Gets or sets the connected stepped playback info of this controller.
        /// </summary>
        public SteppedPlaybackStateInfo ConnectedPlaybackInfo
        {
            get
            {
                // While disconnected this returns null, even if the field still holds an item.
                if (this.Connected)
                {
                    return connectedPlaybackInfo;
                }
                return null;
            }
            set
            {
                if (this.connectedPlaybackInfo != value)
                {
                    // Handlers are moved from the old item to the new one so that only the current
                    // item drives this controller. Removing with a new delegate works because
                    // delegates compare equal by target and method.
                    if (this.connectedPlaybackInfo != null)
                    {
                        this.connectedPlaybackInfo.SelfUpdated -=
                            new EventHandler(ConnectedPlaybackInfo_InfoUpdated);
                        this.connectedPlaybackInfo.CueCollectionUpdated -=
                            new EventHandler(ConnectedPlaybackInfo_CueCollectionUpdated);
                    }

                    this.connectedPlaybackInfo = value;
                    if (this.connectedPlaybackInfo != null)
                    {
                        this.connectedPlaybackInfo.SelfUpdated +=
                            new EventHandler(ConnectedPlaybackInfo_InfoUpdated);
                        this.connectedPlaybackInfo.CueCollectionUpdated +=
                            new EventHandler(ConnectedPlaybackInfo_CueCollectionUpdated);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the live step index for the specified cue.
        /// </summary>
        /// <param name="playbackId">
        /// The ID of the playback.
        /// </param>
        /// <param name="cueId">
        /// The ID of the cue to get the step index of.
        /// </param>
        /// <param name="cues">
        /// The cue collection to lookup the cue index in.
        /// </param>
        /// <returns>
        /// The index of the cue.
        /// -1 if no cue or cue not found.
        /// </returns>
        public int CueStepIndex(int playbackId, int cueId, List<PlaybackCueInformation> cues)
        {
            if (cues != null)
            {
                // Null entries are skipped, and the first matching entry wins.
                for (int i = 0; i < cues.Count; i++)
                {
                    if (cues[i] != null && cues[i].Id == cueId)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// The state of the connected playback.
        /// </summary>
        private LivePlaybackStates connectedPlaybackState;

        /// <summary>
        /// Gets or sets the state of the connected playback.
        /// </summary>
        public LivePlaybackStates ConnectedPlaybackState
        {
            get
            {
                return this.connectedPlaybackState;
            }
            set
            {
                if (this.connectedPlaybackState != value)
                {
                    this.connectedPlaybackState = value;
                    // PlaybackPaused follows the state: true only for Paused, and false for every
                    // other state.
                    if (value == LivePlaybackStates.Paused)
                    {
                        this.PlaybackPaused = true;
                    }
                    else
                    {
                        this.PlaybackPaused = false;
                    }
                }
            }
        }

        /// <summary>
        /// The current position, in seconds, through the current cue.
        /// </summary>
        private float cueProgress;

        /// <summary>
        /// Gets or sets the current position, in seconds, through the current cue.
        /// </summary>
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

        /// <summary>
        /// The current position, in seconds, within the current cue's fade.
        /// </summary>
        private float currentFadePosition;

        /// <summary>
        /// Gets or sets the current position, in seconds, within the current cue's fade.
        /// </summary>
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

        /// <summary>
        /// The duration, in seconds, of the current cue's fade.
        /// </summary>
        private float currentFadeDuration;

        /// <summary>
        /// Gets or sets the duration, in seconds, of the current cue's fade.
        /// </summary>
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
        /// The stepped playback handle of the connected stepped playback.
        /// </summary>
        private SteppedPlaybackHandle connectedPlaybackHandle;

        /// <summary>
        /// Gets or sets the stepped playback handle of the connected stepped playback.
        /// </summary>
        public SteppedPlaybackHandle ConnectedPlaybackHandle
        {
            get
            {
            // Uses the Enter overload that takes ref locked, so Exit is called only if the lock
            // was actually acquired.
            bool locked = false;
            SteppedPlaybackHandle result;
            try
            {
                System.Threading.Monitor.Enter(controllerLock, ref locked);
                result = connectedPlaybackHandle;
            }
            finally
            {
                if ( locked )
                {
                    System.Threading.Monitor.Exit(controllerLock);
                }
            }
            return result;
            }
            private set
            {
            // Uses the same Enter/Exit pattern as the getter. The setter is private, so the handle
            // changes only through connect and disconnect.
            bool locked = false;
            try
            {
                System.Threading.Monitor.Enter(controllerLock, ref locked);
                connectedPlaybackHandle = value;
            }
            finally
            {
                if ( locked )
                {
                    System.Threading.Monitor.Exit(controllerLock);
                }
            }
            }
        }

        /// <summary>
        /// Event handler for this controllers handle controller's release event.
        /// </summary>
        private void handleController_HandleReleased(object sender, HandleReleasedEventArgs e)
        {
            // A release that is part of a move keeps the link. Only a real release of the
            // connected handle disconnects.
            if (e.Handle == this.ConnectedPlaybackHandle && !e.IsMove)
            {
                this.DisconnectPlayback();
            }
        }

        /// <summary>
        /// Connect to the provided playback by specifying the playback handle.
        /// </summary>
        /// <param name="handle">
        /// The playback handle to connect to.
        /// </param>
        public void ConnectPlayback(Handle handle)
        {
            this.ConnectPlaybackHandle(handle);
        }

        /// <summary>
        /// Connect to the provided playback by specifying the playback handle.
        /// </summary>
        /// <param name="handle">
        /// The playback handle to connect to.
        /// </param>
        public virtual void ConnectPlaybackHandle(Handle handle)
        {
            // A handle that is not a SteppedPlaybackHandle is ignored, and the current connection
            // stays as it is.
            SteppedPlaybackHandle steppedHandle = handle as SteppedPlaybackHandle;
            if (steppedHandle != null)
            {
                try
                {
                    // The handle is assigned first, because the ConnectedPlaybackId setter reads
                    // it to fetch the live state.
                    this.ConnectedPlaybackHandle = steppedHandle;
                    this.ConnectedPlaybackId = steppedHandle.PlaybackId;
                }
                catch (System.ServiceModel.FaultException<TitanPlaybackNotFoundException>)
                {
                    this.DisconnectPlayback();
                }
            }
        }

        /// <summary>
        /// Disconnect the currently connected playback.
        /// </summary>
        public virtual void DisconnectPlayback()
        {
            // Clearing the ID runs the disconnect hooks and clears the info and handle. Setting
            // the state to Stop then also sets PlaybackPaused to false.
            this.ConnectedPlaybackId  = -1;
            this.ConnectedPlaybackState = LivePlaybackStates.Stop;
        }

        /// <summary>
        /// Action method for pausing the connected Chase.
        /// </summary>
        [MenuAction("PauseChase", typeof(VoidHandler))]
        public void PauseConnectedPlayback()
        {
            // Does nothing while disconnected.
            if (this.Connected)
            {
                PausePlayback(this.ConnectedPlaybackHandle);
            }
        }

        /// <summary>
        /// Action method for playing the connected playback.
        /// </summary>
        [MenuAction("PlayChase", typeof(VoidHandler))]
		public virtual void PlayConnectedPlayback()
        {
            if (this.Connected)
            {
                this.PlayPlayback(this.ConnectedPlaybackHandle);
            }
        }

        /// <summary>
        /// Action method for playing the specified playback.
        /// </summary>
        /// <param name="handle">
        /// The handle of the playback to play.
        /// </param>
        [MenuAction("Play", typeof(ItemHandleHandler))]
        public virtual void PlayPlayback(Handle handle)
        {
            SteppedPlaybackHandle steppedPlaybackHandle = handle as SteppedPlaybackHandle;
            if (steppedPlaybackHandle != null)
            {
                // -1f is passed as the level argument to Play. Every action sends on the
                // programmers' AB output stream along with this session's client ID.
                LivePlayback.Play(steppedPlaybackHandle.PlaybackId, -1f, this.playbackController.Programmers.ABOutputStream, this.Session.ClientId);
            }
        }

        /// <summary>
        /// Action method for pausing the specified playback.
        /// </summary>
        /// <param name="handle">
        /// The handle of the playback to pause.
        /// </param>
        [MenuAction("Pause", typeof(ItemHandleHandler))]
        public void PausePlayback(Handle handle)
        {
            SteppedPlaybackHandle steppedPlaybackHandle = handle as SteppedPlaybackHandle;
            if (steppedPlaybackHandle != null)
            {
                LivePlayback.Pause(steppedPlaybackHandle.PlaybackId, this.playbackController.Programmers.ABOutputStream, this.Session.ClientId);
            }
        }

        /// <summary>
        /// Action method for reviewing the live cue of the specified playback.
        /// </summary>
        /// <param name="handle">
        /// The handle of the playback to review the live cue of.
        /// </param>
        [MenuAction("Review", typeof(ItemHandleHandler))]
        public virtual void ReviewLiveCue(Handle handle)
        {
            SteppedPlaybackHandle steppedPlaybackHandle = handle as SteppedPlaybackHandle;
            if (steppedPlaybackHandle != null)
            {
                LivePlayback.ReviewLivePlaybackCue(steppedPlaybackHandle.PlaybackId, this.playbackController.Programmers.ABOutputStream, this.Session.ClientId);
            }
        }

        /// <summary>
        /// Snap back to the live step from an override.
        /// </summary>
        /// <param name="handle">
        /// The playback handle to perform the snap back on.
        /// </param>
        [MenuAction("SnapBack", typeof(ItemHandleHandler))]
        public virtual void SnapBack(Handle handle)
        {
            SteppedPlaybackHandle steppedPlaybackHandle = handle as SteppedPlaybackHandle;
            if (steppedPlaybackHandle != null)
            {
                LivePlayback.SnapBack(steppedPlaybackHandle.PlaybackId, this.playbackController.Programmers.ABOutputStream, this.Session.ClientId);
            }
        }

        /// <summary>
        /// Go to the cue before the live cue.
        /// </summary>
        /// <param name="handle">
        /// The playback handle to perform the action on.
        /// </param>
        [MenuAction("GoBack", typeof(ItemHandleHandler))]
        public virtual void GoBack(Handle handle)
        {
            SteppedPlaybackHandle steppedPlaybackHandle = handle as SteppedPlaybackHandle;
            if (steppedPlaybackHandle != null)
            {
                SteppedPlaybackStateInfo info = steppedPlaybackHandle.Info;
                if (info != null)
                {
                    // Nothing happens when the live cue is not in the cue list, for example when
                    // there is no live cue.
                    int liveCueIndex = info.PlaybackInfo.Cues.IndexOf(info.LivePlaybackInfo.LiveCue);
                    if (liveCueIndex >= 0)
                    {
                        int nextCueIndex = liveCueIndex - 1;
                        // Wraps from the first cue to the last. With 5 cues and the live cue at
                        // index 0, the target is index 4.
                        if (nextCueIndex < 0)
                        {
                            nextCueIndex = info.PlaybackInfo.Cues.Count - 1;
                        }
                        if (nextCueIndex < info.PlaybackInfo.Cues.Count)
                        {
                            // Setting the next cue and then firing it makes the previous cue go
                            // live in one action.
                            LivePlayback.SetNextCue(steppedPlaybackHandle.PlaybackId, info.PlaybackInfo.Cues[nextCueIndex], this.playbackController.Programmers.ABOutputStream, this.Session.ClientId);
                            LivePlayback.FireNextCue(steppedPlaybackHandle.PlaybackId, this.playbackController.Programmers.ABOutputStream, this.Session.ClientId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Action method for cutting the next run of the specified playback to live.
        /// </summary>
        /// <param name="handle">
        /// The handle of the playback to cut to live.
        /// </param>
        [MenuAction("CutNextCueToLive", typeof(ItemHandleHandler))]
        public void CutNextStepToLive(Handle handle)
        {
            SteppedPlaybackHandle steppedPlaybackHandle = handle as SteppedPlaybackHandle;
            if (steppedPlaybackHandle != null)
            {
                LivePlayback.SnapNext(steppedPlaybackHandle.PlaybackId, this.playbackController.Programmers.ABOutputStream, this.Session.ClientId);
            }
        }

        /// <summary>
        /// Action method for setting the next step of the specified playback.
        /// </summary>
        /// <param name="handle">
        /// The handle of the playback to set the next step of.
        /// </param>
        /// <param name="stepNumber">
        /// The step number of the next step to set.
        /// </param>
        [MenuAction("SetNextCue", typeof(ItemHandleFloatHandler))]
        public void SetNextStep(Handle handle, float stepNumber)
        {
            // The result is discarded. Callers that need to know whether the step was found should
            // use TrySetNextStep.
            this.TrySetNextStep(handle, stepNumber);
        }

        /// <summary>
        /// Try to set the next step of the specified playback to the specified step number.
        /// </summary>
        /// <param name="handle">
        /// The handle of the playback to set the next step of.
        /// </param>
        /// <param name="stepNumber">
        /// The step number to set the next step to.
        /// </param>
        /// <returns>
        /// A boolean value indicating whether the next step was set.
        /// </returns>
        public bool TrySetNextStep(Handle handle, float stepNumber)
        {
            SteppedPlaybackHandle steppedPlaybackHandle = handle as SteppedPlaybackHandle;
            if (steppedPlaybackHandle != null)
            {
                SteppedPlaybackStateInfo info = steppedPlaybackHandle.Info;
                PlaybackCueInformation cue;
                // The lookup is by exact float step number, so 2.5 matches only a cue numbered
                // exactly 2.5.
                if (info != null && info.CueNumberMap.TryGetValue(stepNumber, out cue))
                {
                    // This only sets the next cue. It does not fire it.
                    LivePlayback.SetNextCue(steppedPlaybackHandle.PlaybackId, cue.Id, this.playbackController.Programmers.ABOutputStream, this.Session.ClientId);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Snap the specified playback to the next cue position
        /// </summary>
        /// <param name="handle">
        /// The handle of the playback.
        /// </param>
        [MenuAction("NextStep", typeof(ItemHandleHandler), null, true)]
        public void NextStep(Handle handle)
        {
            SteppedPlaybackHandle steppedPlaybackHandle = handle as SteppedPlaybackHandle;
            if (steppedPlaybackHandle != null)
            {
                // Fires whatever the server holds as the next cue.
                LivePlayback.FireNextCue(steppedPlaybackHandle.PlaybackId, this.playbackController.Programmers.ABOutputStream, this.Session.ClientId);
            }
        }

        /// <summary>
        /// Indicate to any listening clients that the controlled parameter was changed.
        /// </summary>
        public void OnParameterChanged()
        {
            if (this.ParameterChanged != null)
            {
                this.ParameterChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Protected method to update the specified info instance using the specified live state info.
        /// </summary>
        /// <param name="info">
        /// The info item to update.
        /// </param>
        /// <param name="playbackState">
        /// The live state info to update the info instance with.
        /// </param>
        /// <param name="fireSelfUpdated">
        /// Specifies whether SelfUpdated is fired upon the specified info instance
        /// by this method to indicate that it has finished updating.
        /// </param>
        protected override void UpdateInfoItemLivePlaybackInfo(PlaybackStateInfo info, LivePlaybackInformation playbackState, bool fireSelfUpdated)
        {
            ((SteppedPlaybackStateInfo)info).CurrentStepIndex = this.CueStepIndex(playbackState.Id, playbackState.LiveCue, info.Cues);
            // The step index is set before the base call, so it is already in place if the base
            // fires SelfUpdated.
            base.UpdateInfoItemLivePlaybackInfo(info, playbackState, fireSelfUpdated);
        }

        public override void PlaybackNotFound(int id)
        {
            base.PlaybackNotFound(id);
            // Only a disconnect when the missing playback is the connected one. Other IDs are
            // handled by the base class alone.
            if (id == ConnectedPlaybackId)
            {
                this.DisconnectPlayback();
            }
        }

        public override void Reset()
        {
            // Disconnects first so the disconnect hooks and the info client deregistration run
            // before the base state is reset.
            this.DisconnectPlayback();
            base.Reset();
            // Refreshes last so that PlaybackPaused and PlaybackConnected end up false after the
            // reset.
            this.RefreshProperties();
        }
    }
}
