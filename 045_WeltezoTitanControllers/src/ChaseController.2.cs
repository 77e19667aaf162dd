/*
 * Runs the chase side of stepped playback: it follows one connected chase playback, mirrors its
 * direction, speed, cross-fade and live and next cue numbers into menu properties, and sends user
 * edits back as playback property changes. Wheel and menu actions adjust speed and cross-fade
 * through the ConnectedChaseBpmSpeed, ConnectedChaseSpeedSeconds and ConnectedChaseXFade setters,
 * which read the connected id under controllerLock and call out only after releasing it. Direction
 * actions go through SetDirection, which writes the play order to CueLibrary and then updates the
 * local ChaseDirection flags. Per-playback ChaseStateInfo items are filled from CueLibrary in
 * FillInSpecificInfo, which also keeps the direction in step when the connected chase is
 * refreshed.
 */
using System;
using System.Xml.Serialization;
using Android.Util;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Controllers.Info.Properties;
using Weltezo.Titan.Controllers.Properties;
using Weltezo.Titan.Models;
using Weltezo.Titan.Models.Data;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Items.Flags;
using Weltezo.Menus.Providers;
using Weltezo.Menus.Settings.Gui.Layout;

namespace Weltezo.Titan.Controllers
{
    [MenuProvider("Chases", DefaultHandle = "playbackHandle")]
    public class ChaseController : SteppedPlaybackController, IDistributedMenuProperties
    {
        #region - Properties - //

        #region - Status - //

        [MenuProperty("ChaseConnected")] private readonly MenuProperty<bool> chaseConnected;


        [MenuProperty("Paused")] private readonly MenuProperty<bool> chasePaused;

		[MenuProperty("IgnoreFadeDelayTimes")]private readonly DistributedProperty<bool> ignoreFadeDelayTimes;

        #endregion

        #region - MenuProperties - //

        #region - Direction - //

        [MenuProperty("Direction.IsForwards")] private readonly MenuProperty<bool> directionIsForwards;

        [MenuProperty("Direction.IsBackwards")] private readonly MenuProperty<bool> directionIsBackwards;

        [MenuProperty("Direction.IsBounce")] private readonly MenuProperty<bool> directionIsBounce;

        [MenuProperty("Direction.IsRandom")] private readonly MenuProperty<bool> directionIsRandom;

        #endregion

        #region - Connected Playback - //

        [MenuProperty("ConnectedHandle")]
        private readonly MenuProperty<Handle> connectedHandle;

        [MenuProperty("LiveCueNumber")] private readonly MenuProperty<float> liveCueNumber;

        [MenuProperty("NextCueNumber")] private readonly MenuProperty<float> nextCueNumber;

        #endregion

        #endregion

        #endregion

        #region - Construction - //

        public ChaseController(PlaybackController playbackController, HandleController handleController,
            PlaybackCueController cueController, DistributedPropertiesController distributeController)
            : base(playbackController, handleController, cueController)
        {
            // Every menu property is assigned before RegisterInterfaces hands this controller to
            // Provider, so none of these fields is still null once registration runs.
            chaseConnected = new MenuProperty<bool>(false);

            chasePaused = new MenuProperty<bool>(false);

			ignoreFadeDelayTimes = new DistributedProperty<bool>(false) { DisplayName = "Chase Snap"};

            directionIsForwards = new MenuProperty<bool>(false);

            directionIsBackwards = new MenuProperty<bool>(false);

            directionIsBounce = new MenuProperty<bool>(false);

            directionIsRandom = new MenuProperty<bool>(false);

            connectedHandle = new MenuProperty<Handle>(null);

            liveCueNumber = new MenuProperty<float>(-1.0f);

            nextCueNumber = new MenuProperty<float>(-1.0f);

            // Assigned to the field directly rather than through ChaseDirection, so the four
            // direction flags keep the false values they were just given.
            direction = AcwChasePlayOrder.Default;

            RegisterInterfaces();
            RefreshProperties();

            // Registration with the distributed properties controller comes last, once the
            // controller is already registered with Provider, so GetActionProvider can return it.
            DistributeController = distributeController;
            DistributeController.RegisterDistributedPropertiesClient(this);
        }

        #endregion

        #region - Action Methods - //

        #region - Wheel Parameters - //

        [MenuAction("IncrementSpeed", "Wheel Chase Speed")]
        public void IncrementSpeed(float level, float acceleration)
        {
            // Scales the raw wheel level down by acceleration times 540; for example, a level of
            // 5.4 with acceleration 1 becomes 0.01.
            level *= 1.0f / ((acceleration) * 540f);
            
            if (ConnectedChaseInfo == null) return;

            PlaybackChaseInformation chase = CueLibrary.GetPlayback(ConnectedChaseInfo.PlaybackInfo.Id) as PlaybackChaseInformation;

            // Continuing the example with a temporary tempo of 120 BPM: in BPM units the new speed
            // is 120 + 0.01 * 250 = 122.5. In seconds units it is 0.5 - 0.01 * 10 = 0.4 s, which
            // the seconds setter turns into 150 BPM. Both paths start from the chase's TemporyBpm
            // in CueLibrary, not from the cached state info.
            if (SpeedUnits == TempoUnitsSettings.BPM)
            {
                ConnectedChaseBpmSpeed = chase.TemporyBpm + level * 250f;
            }
            else
            {
                float bpmspeed = BpmToSeconds(chase.TemporyBpm);

                ConnectedChaseSpeedSeconds = bpmspeed - level * 10f;
            }

        }

        [MenuAction("IncrementCrossFade", "Wheel Chase X-Fade")]
        public void IncrementCrossFade(float level, float acceleration)
        {
            // Uses the same scaling as IncrementSpeed. A level of 0.01 on a cross-fade of 0.5
            // gives 0.5 + 0.0275 = 0.5275, and the ConnectedChaseXFade setter then clamps the
            // result to the range 0 to 1.
            level *= 1.0f / ((acceleration) * 540f);

            if (ConnectedChaseInfo == null) return;

            PlaybackChaseInformation chase = CueLibrary.GetPlayback(ConnectedChaseInfo.PlaybackInfo.Id) as  PlaybackChaseInformation;
            ConnectedChaseXFade = chase.XFade + level * 2.75f;
        }

        #endregion

        #endregion

        #region - Base Class Overrides - //

        public override void RegisterInterfaces()
        {
            Provider.RegisterProperty("Chases.Controller", this);
            Provider.RegisterProvider(this);
        }

        protected override void RefreshProperties()
        {
            base.RefreshProperties();
        }

        protected override bool PlaybackConnected
        {
            get { return chaseConnected.Value; }
            // Every assignment publishes the current ConnectedPlaybackHandle as
            // "Chases.ConnectedHandle", even when the connected flag does not change.
            set
            {
                chaseConnected.Value = value;

                Provider.SetProperty("Chases.ConnectedHandle", ConnectedPlaybackHandle);
            }
        }

        protected override bool PlaybackPaused {
            get { return chasePaused.Value; }
            set {
                chasePaused.Value = value;
            }
        }
        #endregion

        public bool IgnoreFadeDelayTimes
		{
			get { return ignoreFadeDelayTimes.Value;}
			set { ignoreFadeDelayTimes.Value = value;}
		}
        #region - Playback Direction - //

        public bool DirectionIsForwards
        {
            get { return directionIsForwards.Value; }
            set { directionIsForwards.Value = value; }
        }

        public bool DirectionIsBackwards
        {
            get { return directionIsBackwards.Value; }
            set { directionIsBackwards.Value = value; }
        }

        public bool DirectionIsBounce
        {
            get { return directionIsBounce.Value; }
            set { directionIsBounce.Value = value; }
        }

        public bool DirectionIsRandom
        {
            get { return directionIsRandom.Value; }
            set { directionIsRandom.Value = value; }
        }
        
        public Handle ConnectedHandle
        {
            get { return connectedHandle.Value; }
            set { connectedHandle.Value = value; }
        }

        #endregion

        #region - Live Cue Properties - //

        public float LiveCueNumber
        {
            get { return liveCueNumber.Value; }
            set { liveCueNumber.Value = value; }
        }

        public float NextCueNumber
        {
            get { return nextCueNumber.Value; }
            set { nextCueNumber.Value = value; }
        }

        #endregion

        #region - Playback Connected - //

        protected override void ConnectedPlaybackDisconnected()
        {
            // Disconnecting resets the direction to Default, which clears all four direction flags
            // unless Default equals one of the four named orders.
            ChaseDirection = AcwChasePlayOrder.Default;
        }

        protected override void ConnectedPlaybackConnected(int playbackId)
        {

            // If no state info exists yet for this id, the direction falls back to Default rather
            // than keeping the previous chase's order.
            ChaseStateInfo chaseInfo = GetInfo(playbackId);

            ChaseDirection = (chaseInfo != null) ? chaseInfo.ChaseInfo.PlayOrder : AcwChasePlayOrder.Default;
        }
        #endregion

        #region - Wheel Parameters - //

        [MenuAction("IncrementWheelParameterFast", typeof(IndexLevelHandler))]
        public void IncrementWheelParameterFast(int wheelIndex, float value)
        {
            // Ten times the normal step, so a value of 0.01 moves a BPM speed by 25 instead of
            // 2.5.
            IncrementWheelParameter(wheelIndex, value * 10.0f);
        }

        [MenuAction("IncrementWheelParameter", "Wheel Chase {0}")]
        public void IncrementWheelParameter(int wheelIndex, float value)
        {
            // Only wheel indexes 0 and 1 are handled; any other index does nothing. Unlike
            // IncrementSpeed, these steps build on the current value read back through the
            // property getters.
            switch (wheelIndex)
            {
                case 0: // Speed
                    ActionScript.AnnotateContextDescription("Speed");
                    if (SpeedUnits == TempoUnitsSettings.BPM)
                    {
                        // Continuing the example with 0.01 at 120 BPM: 122.5 BPM. In seconds
                        // units, 0.5 s drops to 0.4 s, which is 150 BPM. Either way the tempo
                        // rises.
                        ConnectedChaseBpmSpeed += value * 250.0f;
                    }
                    else
                    {
                        ConnectedChaseSpeedSeconds -= value * 10.0f;
                    }
                    break;

                case 1: // XFade
                    ActionScript.AnnotateContextDescription("X-Fade");
                    // Adds 0.025 per 0.01 of input; the setter clamps the sum to between 0 and 1.
                    ConnectedChaseXFade += value * 2.5f;
                    break;
            }
        }

        #endregion

        #region - Distributed Properties - //

        private DistributedPropertiesController DistributeController { get; set; }

        public ActionProvider GetActionProvider()
        {
            return Provider;
        }

        #endregion

        #region - Direction - //

        private AcwChasePlayOrder direction;

        public AcwChasePlayOrder ChaseDirection
        {
            get { return direction; }
            set
            {
                // The flags are only rewritten when the order actually changes. Each flag is true
                // only for its own order, so at most one of them is set at a time.
                if (direction != value)
                {
                    direction = value;
                    DirectionIsForwards = direction.Equals(AcwChasePlayOrder.Forwards);
                    DirectionIsBackwards = direction.Equals(AcwChasePlayOrder.Backwards);
                    DirectionIsBounce = direction.Equals(AcwChasePlayOrder.BackAndForth);
                    DirectionIsRandom = direction.Equals(AcwChasePlayOrder.Random);
                }
            }
        }

        public void SetDirection(AcwTransactionToken token, AcwChasePlayOrder direction)
        {
            int id;

            // The connected id is captured under the lock, and the CueLibrary call and
            // ChaseDirection update run after it is released. When nothing is connected, the call
            // returns without changing anything.
            lock (controllerLock)
            {
                if (!Connected) return;
                id = ConnectedPlaybackId;
            }

            // The play order is sent as its integer enum value.
            CueLibrary.SetPlaybackPropertyValue(token, id, new TitanProperty<PlaybackProperties>(PlaybackProperties.PlayOrder, (int)direction));
            ChaseDirection = direction;
        }

        [MenuAction("Direction.Forwards", "Chase Direction Forwards")]
        public void DirectionForwards()
        {
            SetDirection(Session.CreateToken(), AcwChasePlayOrder.Forwards);
        }

        [MenuAction("Direction.Backwards", "Chase Direction Backwards")]
        public void DirectionBackwards()
        {
            SetDirection(Session.CreateToken(), AcwChasePlayOrder.Backwards);
        }

        [MenuAction("Direction.Bounce", "Chase Direction Bounce")]
        public void DirectionBounce()
        {
            SetDirection(Session.CreateToken(), AcwChasePlayOrder.BackAndForth);
        }

        [MenuAction("Direction.Random", "Chase Direction Random")]
        public void DirectionRandom()
        {
            SetDirection(Session.CreateToken(), AcwChasePlayOrder.Random);
        }
        #endregion

        #region - Connected Speed - //

        public float ConnectedChaseBpmSpeed
        {
            get
            {
                // Returns 0 when nothing is connected or the chase data has not been filled in
                // yet.
                lock (controllerLock)
                {
                    ChaseStateInfo ConnectedChaseInfo = this.ConnectedChaseInfo;

                    return (ConnectedChaseInfo != null && ConnectedChaseInfo.ChaseInfo != null) ? ConnectedChaseInfo.ChaseInfo.TemporyBpm : 0.0f;
                }
            }
            set
            {
                int id = 0;

                bool send = false;

                // The lock is held only to decide whether to send. The value is sent only when
                // connected, chase info exists, and the new BPM differs from the current
                // TemporyBpm, so repeating the same value sends nothing.
                lock (controllerLock)
                {
                    if (Connected)
                    {
                        id = ConnectedPlaybackId;

                        ChaseStateInfo info = GetInfo(id);

                        send = ((info != null) && (info.ChaseInfo != null) &&
                                (info.ChaseInfo.TemporyBpm != value));
                    }
                }

                if (send)
                {
                    // The edit token is tied to this playback id and to the Speed property.
                    playbackController.SetPlaybackSpeed(Session.CreatePropertyEditToken(id, PlaybackProperties.Speed),
                            value, id);
                }

            }
        }

        public TempoUnitsSettings SpeedUnits
        {
            get { return (TempoUnitsSettings)Provider.GetPropertyValue("UserSettings.TempoUnits"); }
        }

        public bool UseTemporaryChaseSpeed
        {
            get { return Provider.GetPropertyBoolean("UserSettings.UseTemporaryChaseSpeed"); }
        }

        public float ConvertChaseSpeed(float speedInBPM)
        {
            // In seconds mode BPM is turned into seconds per step, so 120 BPM becomes 0.5; in BPM
            // mode the value passes through unchanged.
            if (SpeedUnits == TempoUnitsSettings.Seconds)
            {
                return 60.0f / speedInBPM;
            }

            return speedInBPM;
        }

        public float ConnectedChaseSpeedSeconds
        {
            get { return BpmToSeconds(ConnectedChaseBpmSpeed); }
            // Converts seconds back into BPM before storing, so 0.4 s becomes 150 BPM; all speed
            // changes end up going through the BPM setter.
            set { ConnectedChaseBpmSpeed = 60.0f / value; }
        }

        private static float BpmToSeconds(float bpmSpeed)
        {
            // A zero or negative speed maps to 0 seconds, so there is no division by zero.
            if (bpmSpeed > 0.0f)
            {
                return 60.0f / bpmSpeed;
            }

            return 0.0f;
        }

        public int ConnectedChaseXFadeDisplay
        {
            // Shown as a whole percentage; the cast truncates, so 0.5275 displays as 52.
            get { return (int)(ConnectedChaseXFade * 100.0f); }
        }

        public float ConnectedChaseXFade
        {
            get
            {
                return ((ConnectedChaseInfo == null) || (ConnectedChaseInfo.ChaseInfo == null)) ? 0.0f : ConnectedChaseInfo.ChaseInfo.XFade;
            }
            set
            {
                // The value is clamped first, so the comparison and the stored value both use the
                // range 0 to 1.
                if (value > 1.0f) value = 1.0f;
                
				if (value < 0.0f) value = 0.0f;

                int id = 0;
                bool send = false;

                lock (controllerLock)
                {
                    if (Connected)
                    {
                        id = ConnectedPlaybackId;

                        // The cached chase info is updated inside the lock, even when the value is
                        // unchanged. The send flag records whether the value really differed, so
                        // the later property write and the OnSelfUpdated notification happen only
                        // after a real change.
                        send = !(ConnectedChaseInfo.ChaseInfo.XFade == value);

                        ConnectedChaseInfo.ChaseInfo.XFade = value;
                    }
                }

                if (send)
                {
                    CueLibrary.SetPlaybackPropertyValue(Session.CreatePropertyEditToken(id, PlaybackProperties.Xfade), id, new TitanProperty<PlaybackProperties>(PlaybackProperties.Xfade, value));
                    ConnectedChaseInfo.OnSelfUpdated();
                }
            }
        }

        #endregion

        #region - Live Cue - //

        protected override void OnLiveCueChanged()
        {
            base.OnLiveCueChanged();
            // Runs after the base handler so that LiveCue already holds the new cue when it is
            // published under "Chases.LiveCueNumber".
            SetCueNumberProperty("Chases.LiveCueNumber", LiveCue);
        }

        #endregion

        #region - Next Cue - //

        protected override void OnNextCueChanged()
        {
            base.OnNextCueChanged();
            // Publishes NextCue once the base class has handled the change, in the same way as the
            // live cue.
            SetCueNumberProperty("Chases.NextCueNumber", NextCue);
        }

        #endregion

        #region - Tap Tempo - //

        [MenuAction("ConnectedChaseTapWithStamp", "Tap Tempo")]
        public void TapTempo(DateTime panelTimeStamp)
        {
            // Taps are forwarded only while a chase is connected; otherwise the timestamp is
            // dropped.
            if (Connected)
            {
                playbackController.TapTempo(this.ConnectedPlaybackHandle, panelTimeStamp);
            }
        }

        [MenuAction("ConnectedChaseTap", "Tap Tempo")]
        public void TapTempo()
        {
            // Without a panel timestamp, the local time when the tap is handled is used instead.
            TapTempo(DateTime.Now);
        }
        #endregion

        #region - Connected Playback Info - //

        public ChaseStateInfo ConnectedChaseInfo
        {
            // Null when nothing is connected or when the connected item is not a ChaseStateInfo.
            get { return ConnectedPlaybackInfo as ChaseStateInfo; }
        }

        public ChaseStateInfo GetChaseInfo(ChaseHandle chaseHandle)
        {
            // A null handle gives null. The as-cast also gives null for items that are not chase
            // state.
            return (chaseHandle != null) ? GetInfoItem(chaseHandle.PlaybackId) as ChaseStateInfo : null;
        }

        public ChaseStateInfo GetInfo(int playbackId)
        {
            return GetInfoItem(playbackId) as ChaseStateInfo;
        }


        protected override StateInfo CreateInfoItem()
        {
            return new ChaseStateInfo();
        }

        protected override void FillInSpecificInfo(PlaybackStateInfo playbackInfo, int id)
        {
            // The item comes from CreateInfoItem, so the direct cast expects a ChaseStateInfo.
            ChaseStateInfo chaseInfo = (ChaseStateInfo)playbackInfo;

            chaseInfo.ChaseInfo = CueLibrary.GetPlayback(id) as PlaybackChaseInformation;

            chaseInfo.SpeedUnits = this.SpeedUnits;

            // The displayed speed comes from MasteredBpm in the current units, while the wheel and
            // setters work from TemporyBpm. For example, 120 BPM shows as 0.5 in seconds mode.
            chaseInfo.Speed =  ConvertChaseSpeed(chaseInfo.ChaseInfo.MasteredBpm);
            // When the refreshed item is the connected chase, ChaseDirection is resynchronised so
            // the menu direction flags follow play-order changes made elsewhere.
            if (ConnectedChaseInfo != null && id == ConnectedChaseInfo.ChaseInfo.Id)
            {
                ChaseDirection = chaseInfo.ChaseInfo.PlayOrder;
            }
        }

        #endregion

        /// <summary>
        /// The element name used for this controller when it is serialized to XML.
        /// </summary>
        public override string XmlNodeName
        {
            get { return "chaseController"; }
        }
    }
}
