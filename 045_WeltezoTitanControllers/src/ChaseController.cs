/*
 * Exposes the connected chase playback to the menu system. It publishes the chase's state as menu
 * properties: connection, pause, snap, four direction flags and live/next cue numbers. It also
 * turns wheel, button and tap actions into speed, cross-fade, direction and tempo changes, sent
 * through the cue library or the playback controller. Speed is stored as BPM, and seconds are
 * derived as 60 divided by BPM; the "UserSettings.TempoUnits" value picks which unit wheel moves
 * adjust. Setters read the connected id under controllerLock and make core calls after the lock is
 * released. The per-playback state items are ChaseStateInfo objects, refreshed in
 * FillInSpecificInfo, which also keeps the direction flags in step with the connected chase.
 */
using System;

using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

using Weltezo.Menus;
using Weltezo.Acw;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Names used with Provider in this class carry the same "Chases." prefix, for example
    /// "Chases.Controller" and "Chases.LiveCueNumber".
    /// </summary>
    [MenuProvider("Chases", DefaultHandle = "playbackHandle")]

    public class ChaseController : SteppedPlaybackController, IDistributedMenuProperties
    {
        #region Variables
        //Menu properties
        [MenuProperty("ChaseConnected", false)]
        readonly MenuProperty<bool> chaseConnected = new MenuProperty<bool>(false);

        /// <summary>
        /// Backing store for the PlaybackPaused override.
        /// </summary>
        [MenuProperty("Paused", false)]
        readonly MenuProperty<bool> chasePaused = new MenuProperty<bool>(false);

        /// <summary>
        /// A DistributedProperty rather than a plain MenuProperty, so it is shared through the
        /// distributed properties controller. It is shown as "Chase Snap" and is also exposed as an
        /// object through IgnoreFadeDelayProperty.
        /// </summary>
        [MenuProperty("IgnoreFadeDelayTimes", false)]
        readonly DistributedProperty<bool> ignoreFadeDelayTimes = new DistributedProperty<bool>(false){ DisplayName = "Chase Snap" };

        /// <summary>
        /// The four direction flags are written only by the ChaseDirection setter, so at most one
        /// is true, and all are false for Unknown.
        /// </summary>
        [MenuProperty("Direction.IsForwards", false)]
        readonly MenuProperty<bool> directionIsForwards = new MenuProperty<bool>(false);

        [MenuProperty("Direction.IsBackwards", false)]
        readonly MenuProperty<bool> directionIsBackwards = new MenuProperty<bool>(false);

        [MenuProperty("Direction.IsBounce", false)]
        readonly MenuProperty<bool> directionIsBounce = new MenuProperty<bool>(false);

        [MenuProperty("Direction.IsRandom", false)]
        readonly MenuProperty<bool> directionIsRandom = new MenuProperty<bool>(false);



        [MenuProperty("ConnectedHandle", false)]
        readonly MenuProperty<Weltezo.Titan.Controllers.Handles.Handle> connectedHandle = new MenuProperty<Weltezo.Titan.Controllers.Handles.Handle>(null);

        /// <summary>
        /// Starts at -1, which is not a real cue number, until OnLiveCueChanged or OnNextCueChanged
        /// sets it.
        /// </summary>
        [MenuProperty("LiveCueNumber", false)]
        readonly MenuProperty<float> liveCueNumber = new MenuProperty<float>(-1);

        [MenuProperty("NextCueNumber", false)]
        readonly MenuProperty<float> nextCueNumber = new MenuProperty<float>(-1);

        #endregion Variables

        #region Constructors
        /// <summary>
        /// The base controller receives the playback, handle and cue controllers. The distributed
        /// properties controller is kept only by this class.
        /// </summary>
        public ChaseController(PlaybackController playbackController
                                   , Weltezo.Titan.Controllers.Handles.HandleController handleController
                                   , PlaybackCueController cueController
                                   , DistributedPropertiesController distributeController)
                       : base(playbackController, handleController, cueController)
        {
            RegisterInterfaces();

            // Runs after RegisterInterfaces, so the provider entries exist before the base
            // refresh.
            RefreshProperties();

            DistributeController = distributeController;
            // Registers this instance as a client last, after the menu registration and refresh
            // are done.
            DistributeController.RegisterDistributedPropertiesClient(this);
        }



        #endregion

        #region Methods

        #region Speed

        /// <summary>
        /// Wheel action that scales the raw level by 1/(acceleration*540). For example, level 1 at
        /// acceleration 1 gives about 0.00185. In BPM mode that adds about 0.46 BPM.
        /// </summary>
        [MenuAction("IncrementSpeed", "Wheel Chase Speed", false)]
        public void IncrementSpeed(float level, float acceleration)
        {
            // Alter the control value based on the acceleration data
            level *= (1.0f / (acceleration * 540.0f));

            var connectedInfo = ConnectedChaseInfo;
            if (connectedInfo == null)
                return;

            // The current tempo is read fresh from the cue library as the temporary BPM, not from
            // the cached state info.
            var chase = CueLibrary.GetPlayback(connectedInfo.PlaybackInfo.Id) as Acw.Titan.PlaybackChaseInformation;

            if (SpeedUnits == TempoUnitsSettings.BPM)
            {
                ConnectedChaseBpmSpeed = chase.TemporyBpm + level * 250.0f;
            }
            else
            {
                // The current BPM is converted to a period, shortened, and the setter converts it
                // back to BPM. For example, 120 BPM is 0.5 s; a level of 0.01 gives 0.4 s, which
                // is 150 BPM. A positive level speeds the chase up in both modes.
                ConnectedChaseSpeedSeconds = BpmToSeconds(chase.TemporyBpm) - ( level * 10.0f);
            }

            // Raised after each call that gets this far, even when the speed setter found no
            // change to send.
            OnChaseSpeedIncremented(new IncrementChaseSpeedEventArgs { PlaybackChaseInformation = chase});

        }

        public event EventHandler ChaseSpeedIncremented;

        /// <summary>
        /// Passes the IncrementChaseSpeedEventArgs through as the plain EventArgs the event
        /// declares.
        /// </summary>
        protected virtual void OnChaseSpeedIncremented(IncrementChaseSpeedEventArgs e)
        {
            if (ChaseSpeedIncremented != null)
            {
                ChaseSpeedIncremented(this, e);
            }
        }

        #endregion Speed

        #region Cross-Fade
        /// <summary>
        /// Same acceleration scaling as IncrementSpeed, but uses a 2.75 factor. For example, level
        /// 1 at acceleration 1 adds about 0.0051 to the cross-fade.
        /// </summary>
        [MenuAction("IncrementCrossFade", "Wheel Chase X-Fade", false)]
        public void IncrementCrossFade(float level, float acceleration)
        {
            // Alter the control value based on the acceleration data
            level *= (1.0f / (acceleration * 540.0f));

            var connectedInfo = ConnectedChaseInfo;
            if (connectedInfo == null)
                return;

            var chase = CueLibrary.GetPlayback(connectedInfo.PlaybackInfo.Id) as Acw.Titan.PlaybackChaseInformation;
            // Returns silently when the playback is not a chase.
            if (chase == null)
                return;

            // The ConnectedChaseXFade setter clamps the result to the range 0..1.
            ConnectedChaseXFade = chase.XFade + (level * 2.75f);

        }
        #endregion Cross-Fade


        #region IProvider


        public override void RegisterInterfaces()
        {
            // Publishes the controller object itself under "Chases.Controller" before registering
            // it as a provider.
            Provider.RegisterProperty("Chases.Controller", this);
            Provider.RegisterProvider(this);

        }
        #endregion IProvider

        /// <summary>
        /// Adds nothing beyond the base refresh.
        /// </summary>
        protected override void RefreshProperties()
        {
            base.RefreshProperties();

            

        }

        #region Overrides

        protected override bool PlaybackConnected
        {
            get { return chaseConnected.Value; }
            set 
            { 
                chaseConnected.Value = value;
                // Each write also republishes the current ConnectedPlaybackHandle under
                // "Chases.ConnectedHandle", so the menu sees the handle change together with the
                // flag.
                Provider.SetProperty("Chases.ConnectedHandle", this.ConnectedPlaybackHandle);
            }
        }

        protected override bool PlaybackPaused
        {
            get { return chasePaused.Value; }
            set { chasePaused.Value = value; }
        }
        #endregion Overrides

        #region Direction
        public DistributedProperty<bool> IgnoreFadeDelayProperty { get { return ignoreFadeDelayTimes; } }
        public bool IgnoreFadeDelayTimes { get { return ignoreFadeDelayTimes.Value; } set { ignoreFadeDelayTimes.Value = value; } }

        public bool DirectionIsForwards { get { return directionIsForwards.Value; } set { directionIsForwards.Value = value; } }
        public bool DirectionIsBackwards { get { return directionIsBackwards.Value; } set { directionIsBackwards.Value = value; } }
        public bool DirectionIsBounce { get { return directionIsBounce.Value; } set { directionIsBounce.Value = value; } }
        public bool DirectionIsRandom { get { return directionIsRandom.Value; } set { directionIsRandom.Value = value; } }

        public Weltezo.Titan.Controllers.Handles.Handle ConnectedHandle { get { return connectedHandle.Value; } set { connectedHandle.Value = value; } }

        public float LiveCueNumber { get { return liveCueNumber.Value; } set { liveCueNumber.Value = value; } }
        public float NextCueNumber { get { return nextCueNumber.Value; } set { nextCueNumber.Value = value; } }

        protected override void ConnectedPlaybackDisconnected()
        {
            // Unknown clears all four direction flags.
            ChaseDirection = Acw.Titan.AcwChasePlayOrder.Unknown;
        }

        protected override void ConnectedPlaybackConnected(int playbackId)
        {
            // If there is no state info or no chase info for the id, the direction falls back to
            // Unknown.
            ChaseDirection = GetInfo(playbackId)?.ChaseInfo?.PlayOrder ?? Acw.Titan.AcwChasePlayOrder.Unknown;
        }

        /// <summary>
        /// Coarse variant of IncrementWheelParameter that multiplies the value by 10. For example,
        /// 0.1 becomes 1.0, which is +250 BPM in BPM mode.
        /// </summary>
        [MenuAction("IncrementWheelParameterFast", typeof(IndexLevelHandler), null, false)]
        public void IncrementWheelParameterFast(int wheelIndex, float value)
        {
            IncrementWheelParameter(wheelIndex, value * 10.0f);
        }

        [MenuAction("IncrementWheelParameter", "Wheel Chase {0}", false)]
        public void IncrementWheelParameter(int wheelIndex, float value)
        {
            // Wheel 0 adjusts speed and wheel 1 adjusts cross-fade; other indexes do nothing.
            switch (wheelIndex)
            {
                case 0:
                    // Labels the action context with "Speed" before the change.
                    ActionScript.AnnotateContextDescription("Speed");
                    if (SpeedUnits == TempoUnitsSettings.BPM)
                    {
                        // Read-modify-write through the property. The setter sends to the core
                        // only if the BPM actually differs.
                        ConnectedChaseBpmSpeed += value * 250.0f;
                        return;
                    }
                    // Subtracting makes a positive wheel value shorten the period, which speeds
                    // the chase up, the same way as BPM mode.
                    ConnectedChaseSpeedSeconds -= value * 10.0f;
                    return;
                case 1:
                    ActionScript.AnnotateContextDescription("X-Fade");
                    // Uses a 2.5 factor per unit, and the result is clamped by the setter.
                    ConnectedChaseXFade += value * 2.5f;
                    return;
            }
        }


        /// <summary>
        /// Cached play order. The setter rewrites the flags only when the value changes.
        /// </summary>
        Acw.Titan.AcwChasePlayOrder direction = Acw.Titan.AcwChasePlayOrder.Unknown;
        public Acw.Titan.AcwChasePlayOrder ChaseDirection
        {
            get { return direction; }
            set
            {
                if (direction != value)
                {
                    direction = value;
                    DirectionIsForwards = (direction == Acw.Titan.AcwChasePlayOrder.Forwards);
                    DirectionIsBackwards = (direction == Acw.Titan.AcwChasePlayOrder.Backwards);
                    DirectionIsBounce = (direction == Acw.Titan.AcwChasePlayOrder.Bounce);
                    DirectionIsRandom = (direction == Acw.Titan.AcwChasePlayOrder.Random);
                }
            }
        }

        /// <summary>
        /// Sends the new play order to the core, then updates the local flags at once instead of
        /// waiting for a refresh.
        /// </summary>
        public void SetDirection(Acw.AcwTransactionToken token, Acw.Titan.AcwChasePlayOrder direction)
        {
            int id;
            lock (controllerLock)
            {
                // If nothing is connected, nothing is sent and the flags are left unchanged.
                if (!Connected)
                    return;

                id = ConnectedPlaybackId;
            }

            // The core call happens outside the lock, using the id captured inside it. The play
            // order is sent as its integer value.
            CueLibrary.SetPlaybackPropertyValue(token,
                                                id,
                                                new Acw.Titan.TitanProperty<Acw.Titan.PlaybackProperties>(Acw.Titan.PlaybackProperties.PlayOrder, (int)direction));

            ChaseDirection = direction;

        }

        [MenuAction("Direction.Forwards", "Chase Direction Forwards")]
        public void DirectionForwards()
        {
            // Each direction action creates a new transaction token.
            SetDirection(Session.CreateToken(), Acw.Titan.AcwChasePlayOrder.Forwards);
        }
        [MenuAction("Direction.Backwards", "Chase Direction Backwards")]
        public void DirectionBackwards()
        {
            SetDirection(Session.CreateToken(), Acw.Titan.AcwChasePlayOrder.Backwards);
        }
        [MenuAction("Direction.Bounce", "Chase Direction Bounce")]
        public void DirectionBounce()
        {
            SetDirection(Session.CreateToken(), Acw.Titan.AcwChasePlayOrder.Bounce);
        }
        [MenuAction("Direction.Random", "Chase Direction Random")]
        public void DirectionRandom()
        {
            SetDirection(Session.CreateToken(), Acw.Titan.AcwChasePlayOrder.Random);
        }
        #endregion Direction

        #region Speed
        public float ConnectedChaseBpmSpeed
        {
            get
            {
                lock (controllerLock)
                {
                    // Returns 0 when there is no connected chase info.
                    return ConnectedChaseInfo == null || ConnectedChaseInfo.ChaseInfo == null
                                    ? 0
                                    : ConnectedChaseInfo.ChaseInfo.TemporyBpm;
                }
            }
            set
            {
                int chaseId = 0;
                bool change = false;
                lock (controllerLock)
                {
                    if (Connected)
                    {
                        chaseId = ConnectedPlaybackId;
                        var info = GetInfo(chaseId);
                        // Compares against the stored temporary BPM for the connected id. Missing
                        // info, or no connection, means no change.
                        change = (info != null && info.ChaseInfo != null)
                                    ? info.ChaseInfo.TemporyBpm != value
                                    : false;
                    }
                }

                if (change)
                    playbackController.SetPlaybackSpeed(Session.CreatePropertyEditToken(chaseId, "Speed"), value, chaseId);
            }
        }
                
        public TempoUnitsSettings SpeedUnits
        {
            // Read from the provider on every access, so a change to the user setting applies to
            // the next wheel move.
            get { return (TempoUnitsSettings)Provider.GetPropertyValue("UserSettings.TempoUnits"); }
        }

        public bool UseTemporaryChaseSpeed
        {
            // Read from the provider on every access.
            get { return Provider.GetPropertyBoolean("UserSettings.UseTemporaryChaseSpeed"); }
        }

        public float ConvertChaseSpeed(float speedInBPM)
        {
            // In Seconds mode this returns 60/BPM, so 120 becomes 0.5. Otherwise the BPM is
            // returned unchanged.
            if (SpeedUnits == TempoUnitsSettings.Seconds)
            {
                return 60f / speedInBPM;
            }
            else
            {
                return speedInBPM;
            }
        }

        public float ConnectedChaseSpeedSeconds
        {
            get
            {
                return BpmToSeconds(ConnectedChaseBpmSpeed);
            }
            set
            {
                // Zero or negative seconds map to 0 BPM. For example, 0.25 s gives 240 BPM.
                if (value > 0)
                {
                    ConnectedChaseBpmSpeed = 60f / value;
                }
                else
                {
                    ConnectedChaseBpmSpeed = 0;
                }
            }
        }

        static float BpmToSeconds(float bpmSpeed)
        {
            // Zero or negative BPM reads as 0 seconds instead of dividing by zero.
            if (bpmSpeed > 0f)
            {
                return 60f / bpmSpeed;
            }
            else
            {
                return 0f;
            }
        }

        #endregion Speed

        #region Cross-Fade

        /// <summary>
        /// The cross-fade as a truncated percentage. For example, 0.456 becomes 45.
        /// </summary>
        public int ConnectedChaseXFadeDisplay { get { return (int)(ConnectedChaseXFade * 100.0f); } }

        public float ConnectedChaseXFade
        {
            get
            {
                // Returns 0 when there is no connected chase info. Unlike the speed getter, it
                // reads without the lock.
                return ConnectedChaseInfo == null || ConnectedChaseInfo.ChaseInfo == null
                                            ? 0.0f
                                            : ConnectedChaseInfo.ChaseInfo.XFade;
            }
            set
            {

                // Clamps to 0..1 before comparing, so out-of-range input is stored as the nearest
                // bound.
                if (value > 1.0f)
                    value = 1.0f;
                if (value < 0.0f)
                    value = 0.0f;

                // Tell the core the new values
                int id = 0;
                bool update = false;

                lock (controllerLock)
                {
                    if (Connected)
                    {
                        id = ConnectedPlaybackId;
                        // The cached value is written in place, so the getter reflects the new
                        // cross-fade before the core confirms it. The update flag is true only
                        // when it differed.
                        update = ConnectedChaseInfo.ChaseInfo.XFade != value;
                        ConnectedChaseInfo.ChaseInfo.XFade = value;

                    }
                }
                if (update)
                {

                    // Sent outside the lock with a per-playback "Xfade" edit token.
                    CueLibrary.SetPlaybackPropertyValue(Session.CreatePropertyEditToken(id, "Xfade"),
                                                       id,
                                                       new Acw.Titan.TitanProperty<Acw.Titan.PlaybackProperties>(Acw.Titan.PlaybackProperties.Xfade, value));

                    // Notifies listeners of the cached info that it changed locally.
                    ConnectedChaseInfo.OnSelfUpdated();
                }
            }
        }

        /// <summary>
        /// Sets the cross-fade of any chase handle, connected or not. It sends the value as given,
        /// without clamping or updating the cache. Handles that are not ChaseHandle are ignored.
        /// </summary>
        [MenuAction("SetXFade")]
        public void SetXFade(Weltezo.Titan.Controllers.Handles.Handle handle, float crossfade)
        {
            ChaseHandle chaseHandle = handle as ChaseHandle;

            if (chaseHandle == null)
                return;

            // This token also carries the description "Set Chase XFade".
            Acw.AcwTransactionToken token = Session.CreatePropertyEditToken(chaseHandle.PlaybackId, "Xfade", "Set Chase XFade");
            Acw.Titan.TitanProperty<Acw.Titan.PlaybackProperties> property = new Acw.Titan.TitanProperty<Acw.Titan.PlaybackProperties>(Acw.Titan.PlaybackProperties.Xfade, crossfade);
            
            CueLibrary.SetPlaybackPropertyValue(token,chaseHandle.PlaybackId,property);
        }

        #endregion Cross-Fade

        protected override void OnLiveCueChanged()
        {
            base.OnLiveCueChanged();

            // Publishes the live cue number after the base class has handled the change.
            SetCueNumberProperty("Chases.LiveCueNumber", LiveCue);
        }

        protected override void OnNextCueChanged()
        {
            base.OnNextCueChanged();

            // Publishes the next cue number after the base handling, the same way as the live cue.
            SetCueNumberProperty("Chases.NextCueNumber", NextCue);
        }

        #region Menu Actions

        [MenuAction("ConnectedChaseTapWithStamp", "Tap Tempo", false)]
        public void TapTempo(DateTime panelTimeStamp)
        {
            // Ignored when nothing is connected. The panel's timestamp is passed through as given.
            if( Connected)
                playbackController.TapTempo(ConnectedPlaybackHandle, panelTimeStamp);

        }

        [MenuAction("ConnectedChaseTap", "Tap Tempo", false)]
        public void TapTempo()
        {
            // Uses the local clock as the tap timestamp.
            TapTempo(DateTime.Now);
        }

        #endregion Menu Actions

        #region Information Management

        /// <summary>
        /// Null when nothing is connected or the connected info is not a ChaseStateInfo.
        /// </summary>
        public ChaseStateInfo ConnectedChaseInfo { get { return ConnectedPlaybackInfo as ChaseStateInfo; } }
        public ChaseStateInfo GetChaseInfo(ChaseHandle chaseHandle)
        {
            // A null handle gives null rather than a lookup.
            return chaseHandle != null ? GetInfoItem(chaseHandle.PlaybackId) as ChaseStateInfo : null;
        }
        public ChaseStateInfo GetInfo(int playbackId) { return GetInfoItem(playbackId) as ChaseStateInfo; }

        /// <summary>
        /// Items created here are ChaseStateInfo, which the cast in FillInSpecificInfo expects.
        /// </summary>
        protected override StateInfo CreateInfoItem()
        {
            return new ChaseStateInfo();
        }

        /// <summary>
        /// Refreshes one state item: chase info from the cue library, the current units, and a
        /// speed converted from the mastered BPM (not the temporary one).
        /// </summary>
        protected override void FillInSpecificInfo(PlaybackStateInfo playbackInfo, int id)
        {

            ChaseStateInfo chaseInfo = (ChaseStateInfo)playbackInfo;

            chaseInfo.ChaseInfo = CueLibrary.GetPlayback(id) as Acw.Titan.PlaybackChaseInformation;

            chaseInfo.SpeedUnits = SpeedUnits;

            chaseInfo.Speed = ConvertChaseSpeed(chaseInfo.ChaseInfo.MasteredBpm);

            // Only the connected chase drives the direction flags; refreshes of other chases leave
            // them unchanged.
            if (ConnectedChaseInfo != null && id == ConnectedChaseInfo.ChaseInfo.Id)
            {
                ChaseDirection = chaseInfo.ChaseInfo.PlayOrder;

            }

        }
        #endregion

        #region XMLNode
        public override string XmlNodeName
        {
            get { return "chaseController"; }
        }
        #endregion XmlNode

        #endregion Methods
        /// <summary>
        /// Assigned once, in the constructor.
        /// </summary>
        private DistributedPropertiesController DistributeController { get; set; }

        #region IDistributedPropertyClient

        public Weltezo.Menus.Providers.ActionProvider GetActionProvider()
        {
            // Returns the same Provider used for menu registration.
            return Provider;
        }

        /// <summary>
        /// Carries the chase information read by IncrementSpeed when it raises
        /// ChaseSpeedIncremented.
        /// </summary>
        public class IncrementChaseSpeedEventArgs : EventArgs
        {
            public Acw.Titan.PlaybackChaseInformation PlaybackChaseInformation { get; set; }
        }
        #endregion IDistributedPropertyClient
    }
}
