/*
 * Per-fixture intensity view model that turns the fixture's dimmer control state into a level, an
 * intensity label, an activity direction and the names of its playback and cue. OnInfoUpdated
 * picks the dimmer entry from the fixture information, and DimmerControlInfo keeps an Updated
 * subscription on it so later changes rerun OnDimmerControlInfoUpdated. The playback and live cue
 * state objects are subscribed the same way to keep their names current, each setter unhooking the
 * previous object first. Playbacks and Shapes must be assigned beforehand, because playback, cue
 * and shape lookups are skipped while they are null.
 */
namespace Weltezo.Screens.Touch.Controls.FixtureIntensityView
{
    using Weltezo.Screens.Touch.Controls.PatchDisplay;
    using Weltezo.Screens.Touch.ViewModels;
    using Weltezo.Acw.Titan;
    using Weltezo.General.Utilities;
    using Weltezo.General.WpfControlLibrary;
    using Weltezo.Titan.Controllers;
    using Weltezo.Titan.Controllers.Handles;
    using Weltezo.Titan.Controllers.Handles.Custom;
    using Weltezo.Titan.Controllers.Info;
    using Weltezo.Titan.PixelMapper.Info.Shapes;

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Runtime.CompilerServices;

    using System.Windows.Threading;

    public class FixtureIntensityViewModel: FixtureHandleViewModel
    {
        private Dispatcher Dispatcher { get; set; }

        #region Collection Properties

        /// <summary>
        /// A complete collection of all the playback specified by the asynchronusly sent info
        /// </summary>
        public PlaybackController Playbacks { get; set; }
        /// <summary>
        /// Supplies shape information for the ShapeId lookup; while it is null no shape is resolved
        /// and HasShape stays false.
        /// </summary>
        public ShapeController Shapes { get; set; }

        #endregion

        public FixtureIntensityViewModel() : base()
        {
            this.Dispatcher = Dispatcher.CurrentDispatcher;

            // Level is still 0 here, so the label starts as the non-compact percentage format of
            // zero.
            UpdateIntensityString();
            InfoSubscriptionRequired = true;
        }

        protected override void OnDispose()
        {
            // Clearing the dimmer entry detaches its Updated handler and runs the reset branch of
            // OnDimmerControlInfoUpdated before the base disposal.
            this.DimmerControlInfo = null;
            base.OnDispose();
        }

        protected override void OnInfoUpdated()
        {
            base.OnInfoUpdated();

            UpdateDimmerControlInfo();

            // With no FixtureInfo the null-conditional chain yields null and the mask falls back
            // to default. Otherwise the time group for the programmer's attribute group is looked
            // up.
            this.AttributeMask = this.FixtureInfo?.TimeGroups.GetValueOrDefault(this.FixtureInfo.AttributeGroupInProgrammer) ?? default;

            // Recomputed here as well as in the Level and HasEffect setters, because a change in
            // IsInProgrammer alone would otherwise not update it.
            this.IsActive = this.Level > 0 || this.HasEffect || this.IsInProgrammer;
        }

        private void UpdateDimmerControlInfo()
        {
            FixtureControlStateInfo dimmerControlInfo = null;

            // check if there is info or something in the programmer
            if (FixtureInfo != null)
            {
                // get the dimmer control info (always there)
                FixtureInfo.ControlMap.TryGetValue((int)FixtureControlId.Dimmer, out dimmerControlInfo);
            }

            // A missing dimmer entry or missing FixtureInfo leaves null, which makes
            // OnDimmerControlInfoUpdated take its reset branch.
            this.DimmerControlInfo = dimmerControlInfo;
        }

        #region DimmerControlInfo

        private FixtureControlStateInfo dimmerControlInfo;
        private float? preProgrammerLevel = null;
        public FixtureControlStateInfo DimmerControlInfo
        {
            get
            {
                return dimmerControlInfo;
            }
            set
            {
                // Reassigning the same instance does nothing; changes within that instance arrive
                // through its Updated event instead.
                if (value != dimmerControlInfo)
                {
                    if (dimmerControlInfo != null)
                    {
                        dimmerControlInfo.Updated -= DimmerControlInfo_Updated;
                    }

                    dimmerControlInfo = value;

                    if (dimmerControlInfo != null)
                    {
                        dimmerControlInfo.Updated += DimmerControlInfo_Updated;
                    }

                    // Runs after the handler swap, so the derived values reflect the entry now
                    // held, including null.
                    OnDimmerControlInfoUpdated();
                }
            }
        }

        private void DimmerControlInfo_Updated(object sender, EventArgs e)
        {
            OnDimmerControlInfoUpdated();
        }

        private void OnDimmerControlInfoUpdated()
        {
            FixtureControlInformation info = null;

            if (DimmerControlInfo != null)
            {
                info = DimmerControlInfo.ControlInfo;
            }

            if (info != null)
            {
                // get the playback/cue stack ids
                if (ShowCueInformation)
                {
                    // PlaybackId is set before LiveCueId because the PlaybackId setter resets
                    // LiveCueId to 0 and the cue lookup uses PlaybackId. The reverse order would
                    // leave the live cue cleared whenever the playback changed.
                    this.PlaybackId = info.ActivePlayback;
                    this.LiveCueId = info.ActiveCue;
                }
                else
                {
                    // With cue information hidden, both ids are zeroed. When Playbacks is set,
                    // this drops the playback and cue handles and empties their names.
                    this.PlaybackId = 0;
                    this.LiveCueId = 0;
                }

                // True when the level's source flags share any bit with the three programmer
                // sources, for example Programmer alone or Programmer combined with other flags.
                var programmerLevelActive = ((int)info.ProgrammerLevel.Source & (int)(ControlValueSource.Programmer | ControlValueSource.MA1Programmer | ControlValueSource.MA2Programmer)) > 0;
                if (programmerLevelActive && (preProgrammerLevel == null))
                {
                    // The snapshot is taken on the first update where a programmer drives the
                    // level, before Level is overwritten below, so it holds the level from before
                    // the programmer took over. For example, a cue level of 0.4 raised to 0.7 in
                    // the programmer keeps 0.4 here and compares as GoingUp.
                    preProgrammerLevel = this.Level;
                }
                else if (!programmerLevelActive && (preProgrammerLevel != null))
                {
                    // Dropped once no programmer source remains, so activity falls back to the cue
                    // tracking logic.
                    preProgrammerLevel = null;
                }

                // get the level (0..1)
                this.Level = info.ProgrammerLevel.RangeValue.ScaledValue;
                // ShapeId is set before HasEffect because its setter updates ShapeInfo and
                // therefore HasShape, which the next line reads.
                this.ShapeId = info.ProgrammerLevel.ShapeId;
                // An effect counts when a non-block shape is present and not blocked, or when the
                // pixel map alpha is above zero.
                this.HasEffect = (this.HasShape && !info.ProgrammerLevel.IsEffectBlocked()) || info.ProgrammerLevel.PixelMapAlpha > 0;

                // if we have an effect then we can ignore
                if (this.HasEffect)
                {
                    this.ActivityType = FixtureIntensityActivityType.Shape;
                }
                else if (preProgrammerLevel != null)
                {
                    // Compares against the pre-programmer snapshot rather than the previous
                    // update, so the direction stays the same for as long as the programmer holds
                    // the level.
                    this.ActivityType = this.CompareLevels((float)preProgrammerLevel, this.Level);
                }
                else
                {
                    // get a tracking direction
                    this.ActivityType = this.GetActivityForCue(info.Tracking, info.CueFadeDirection, this.Level);
                }
            }
            else
            {
                // Without a dimmer entry everything derived is reset. The playback id stays
                // unchanged if Playbacks is null, because that setter ignores assignments then.
                PlaybackId = 0;
                LiveCueId = 0;
                preProgrammerLevel = null;

                Level = 0;
                HasEffect = false;
                ActivityType = FixtureIntensityActivityType.Equal;
            }
        }

        #endregion

        private float level;
        public float Level
        {
            get
            {
                return this.level;
            }
            set
            {
                // Uses exact float comparison; any different value updates IsActive and the label
                // before notifying.
                if (value != level)
                {
                    level = value;
                    IsActive = value > 0 || HasEffect || IsInProgrammer;
                    UpdateIntensityString();
                    OnPropertyChanged("Level");
                }
            }
        }

        private bool hasEffect;
        public bool HasEffect
        {
            get
            {
                return this.hasEffect;
            }
            set
            {
                if (value != hasEffect)
                {
                    hasEffect = value;
                    // Only IsActive is notified here; HasEffect itself raises no property change.
                    IsActive = Level > 0 || value || IsInProgrammer;
                }
            }
        }

        private int playbackId;
        public int PlaybackId
        {
            get { return playbackId; }
            set
            {
                // While Playbacks is null the assignment is ignored and the stored id keeps its
                // old value.
                if (value != playbackId && Playbacks != null)
                {
                    playbackId = value;
                    // Clears the live cue first, so no cue handle from the previous playback
                    // survives the switch.
                    this.LiveCueId = 0;

                    if (playbackId > 0)
                    {
                        this.PlaybackHandle = Playbacks.GetPlaybackHandle(playbackId, true, true);
                    }
                    else
                    {
                        this.PlaybackHandle = null;
                    }
                }
            }
        }

        private PlaybackHandle playbackHandle;
        public PlaybackHandle PlaybackHandle
        {
            get
            {
                return playbackHandle;
            }
            set
            {
                if (value != playbackHandle)
                {
                    playbackHandle = value;

                    if (playbackHandle != null)
                    {
                        this.PlaybackStateInfo = playbackHandle.Info;
                    }
                    else
                    {
                        this.PlaybackStateInfo = null;
                    }
                }
            }
        }

        private PlaybackStateInfo playbackStateInfo;
        public PlaybackStateInfo PlaybackStateInfo
        {
            get
            {
                return playbackStateInfo;
            }
            set
            {
                if (value != playbackStateInfo)
                {
                    if (playbackStateInfo != null)
                    {
                        playbackStateInfo.PlaybackInformationUpdated -= PlaybackStateInfo_PlaybackInformationUpdated;
                    }

                    playbackStateInfo = value;

                    if (playbackStateInfo != null)
                    {
                        playbackStateInfo.PlaybackInformationUpdated += PlaybackStateInfo_PlaybackInformationUpdated;
                    }

                    // Refreshes the name immediately, so a null state info leaves PlaybackName
                    // empty rather than stale.
                    PlaybackStateInfo_PlaybackInformationUpdated(this, EventArgs.Empty);
                }
            }
        }

        private void PlaybackStateInfo_PlaybackInformationUpdated(object sender, EventArgs e)
        {
            this.PlaybackName = PlaybackHandle?.GetDescription(true) ?? string.Empty;
        }

        private string playbackName = string.Empty;
        public string PlaybackName
        {
            get
            {
                return this.playbackName;
            }
            set
            {
                if (value != playbackName)
                {
                    playbackName = value;
                    OnPropertyChanged("PlaybackName");
                }
            }
        }

        private int liveCueId;
        public int LiveCueId
        {
            get { return liveCueId; }
            set
            {
                // make sure the playback handle is a stepped playback first!
                if (!(PlaybackHandle is SteppedPlaybackHandle))
                {
                    value = 0;
                }

                // Zero is always accepted so the cue can be cleared. A non-zero id needs Playbacks
                // for the handle lookup, which uses the current PlaybackId.
                if (value != liveCueId && (value == 0 || Playbacks != null))
                {
                    liveCueId = value;

                    if (liveCueId > 0)
                    {
                        this.LiveCueHandle = Playbacks.CueController.GetHandle(PlaybackId, liveCueId);
                    }
                    else
                    {
                        this.LiveCueHandle = null;
                    }
                }
            }
        }

        private PlaybackCueHandle liveCueHandle;
        public PlaybackCueHandle LiveCueHandle
        {
            get
            {
                return liveCueHandle;
            }
            set
            {
                if (value != liveCueHandle)
                {
                    liveCueHandle = value;

                    if (liveCueHandle != null)
                    {
                        this.LiveCueStateInfo = liveCueHandle.Info;
                    }
                    else
                    {
                        this.LiveCueStateInfo = null;
                    }

                    // The name is refreshed here rather than in the LiveCueStateInfo setter, which
                    // only moves the SelfUpdated subscription.
                    LiveCueStateInfo_SelfUpdated(this, EventArgs.Empty);
                }
            }
        }

        private PlaybackCueStateInfo liveCueStateInfo;
        public PlaybackCueStateInfo LiveCueStateInfo
        {
            get
            {
                return liveCueStateInfo;
            }
            set
            {
                if (value != liveCueStateInfo)
                {
                    if (liveCueStateInfo != null)
                    {
                        liveCueStateInfo.SelfUpdated -= LiveCueStateInfo_SelfUpdated;
                    }

                    liveCueStateInfo = value;

                    if (liveCueStateInfo != null)
                    {
                        liveCueStateInfo.SelfUpdated += LiveCueStateInfo_SelfUpdated;
                    }
                }
            }
        }

        private void LiveCueStateInfo_SelfUpdated(object sender, EventArgs e)
        {
            this.LiveCueName = LiveCueHandle?.GetDescription(true) ?? string.Empty;
        }

        private string liveCueName = string.Empty;
        public string LiveCueName
        {
            get
            {
                return this.liveCueName;
            }
            set
            {
                if (value != liveCueName)
                {
                    liveCueName = value;
                    OnPropertyChanged("LiveCueName");
                }
            }
        }

        private AcwRecordMask attributeMask;
        public AcwRecordMask AttributeMask
        {
            get
            {
                return this.attributeMask;
            }
            set
            {
                if (value != attributeMask)
                {
                    attributeMask = value;
                    OnPropertyChanged("AttributeMask");
                }
            }
        }

        private void UpdateIntensityString()
        {
            // Rounds before comparing, so values just below full read as FL. In compact mode 0.996
            // rounds to 1.00 and shows FL, while normal mode rounds to three places, keeps 0.996
            // and shows 99.6%.
            if (Math.Round(Level, this.CompactMode ? 2 : 3) >= 1)
            {
                this.IntensityString = "FL";
            }
            else
            {
                // Compact mode shows a whole number without a percent sign (0.5 gives 50), and
                // normal mode shows one decimal with a sign (50.0%). The digit format follows the
                // current culture.
                this.IntensityString = string.Format((this.CompactMode ? "{0:N0}" : "{0:N1}%"), (float)(Level * 100.0f));
            }
        }

        private string intensityString = string.Empty;
        public string IntensityString
        {
            get
            {
                return this.intensityString;
            }
            set
            {
                if (value != intensityString)
                {
                    intensityString = value;
                    OnPropertyChanged("IntensityString");
                }
            }
        }

        private FixtureIntensityActivityType activityType;
        public FixtureIntensityActivityType ActivityType
        {
            get
            {
                return this.activityType;
            }
            set
            {
                if (value != this.activityType)
                {
                    this.activityType = value;
                    OnPropertyChanged("ActivityType");
                }
            }
        }

        private bool isActive;
        public bool IsActive
        {
            get
            {
                return this.isActive;
            }
            set
            {
                if (value != this.isActive)
                {
                    this.isActive = value;
                    OnPropertyChanged("IsActive");
                }
            }
        }

        /// <summary>
        /// Uses exact comparison, so any difference at all counts as a direction.
        /// </summary>
        private FixtureIntensityActivityType CompareLevels(float previousLevel, float currentLevel)
        {
            if (currentLevel == previousLevel)
            {
                return FixtureIntensityActivityType.Equal;
            }
            else if (currentLevel < previousLevel)
            {
                return FixtureIntensityActivityType.GoingDown;
            }
            else
            {
                return FixtureIntensityActivityType.GoingUp;
            }
        }

        /// <summary>
        /// Block, Blind and Hazy always show Block. Track shows Tracked only above zero.
        /// Otherwise the fade direction decides, and any other direction gives Equal.
        /// </summary>
        private FixtureIntensityActivityType GetActivityForCue(AcwTrackingType trackingMode, AcwFadeDirection fadeDirection, float level)
        {
            switch (trackingMode)
            {
                case AcwTrackingType.Block:
                case AcwTrackingType.Blind:
                case AcwTrackingType.Hazy:
                    return FixtureIntensityActivityType.Block;
                case AcwTrackingType.Track:
                    if (level > 0)
                    {
                        return FixtureIntensityActivityType.Tracked;
                    }
                    else
                    {
                        return FixtureIntensityActivityType.Equal;
                    }
                default:
                    switch (fadeDirection)
                    {
                        case AcwFadeDirection.Down:
                            return FixtureIntensityActivityType.GoingDown;
                        case AcwFadeDirection.Up:
                            return FixtureIntensityActivityType.GoingUp;
                    }
                    break;
            }

            return FixtureIntensityActivityType.Equal;
        }

        protected int ShapeId
        {
            get { return shapeId; }
            set
            {
                if (value != shapeId)
                {
                    shapeId = value;

                    // Looks up the shape only when Shapes is set and the id is non-zero; otherwise
                    // ShapeInfo becomes null and HasShape false.
                    if (null != Shapes && shapeId != 0)
                    {
                        ShapeInfo = this.Shapes.GetShapeInfo(ShapeId);
                    }
                    else
                    {
                        ShapeInfo = null;
                    }
                }
            }
        }

        private int shapeId;
        protected ShapeStateInfo ShapeInfo
        {
            get
            {
                return this.shapeInfo;
            }
            set
            {
                if (value != shapeInfo)
                {
                    this.shapeInfo = value;
                    // The is test binds before the comparison with false. HasShape is therefore
                    // true for any shape info whose editor shape is not a BlockShapeInfo,
                    // including a null editor shape.
                    HasShape = shapeInfo != null && shapeInfo.EffectEditorShapeInformation is BlockShapeInfo == false;
                }
            }
        }

        private ShapeStateInfo shapeInfo;
        /// <summary>
        /// Plain auto-property with no change notification; in this class it is written only by the
        /// ShapeInfo setter.
        /// </summary>
        public bool HasShape { get; set; }

        #region DisplayOptions
        private TitleNumberDisplay titleNumberDisplay = TitleNumberDisplay.UserNumber;
        public TitleNumberDisplay TitleNumberDisplay
        {
            get
            {
                return this.titleNumberDisplay;
            }
            set
            {
                if (value != titleNumberDisplay)
                {
                    titleNumberDisplay = value;
                    OnPropertyChanged("TitleNumberDisplay");
                }
            }
        }

        private bool showLegend = true;
        public bool ShowLegend
        {
            get
            {
                return this.showLegend;
            }
            set
            {
                if (value != showLegend)
                {
                    showLegend = value;
                    OnPropertyChanged("ShowLegend");
                }
            }
        }

        private bool showCueInformation = true;
        public bool ShowCueInformation
        {
            get
            {
                return this.showCueInformation;
            }
            set
            {
                if (value != showCueInformation)
                {
                    showCueInformation = value;

                    // Reruns the dimmer update so playback and cue ids are cleared or restored at
                    // once, instead of waiting for the next Updated event.
                    OnDimmerControlInfoUpdated();
                    OnPropertyChanged("ShowCueInformation");
                }
            }
        }

        private bool showAttributeMask = true;
        public bool ShowAttributeMask
        {
            get
            {
                return this.showAttributeMask;
            }
            set
            {
                if (value != showAttributeMask)
                {
                    showAttributeMask = value;
                    OnPropertyChanged("ShowAttributeMask");
                }
            }
        }

        private bool showStatusIcons = true;
        public bool ShowStatusIcons
        {
            get
            {
                return showStatusIcons;
            }
            set
            {
                if (value != showStatusIcons)
                {
                    showStatusIcons = value;
                    OnPropertyChanged("ShowStatusIcons");
                }
            }
        }

        private bool compactMode;
        public bool CompactMode
        {
            get
            {
                return compactMode;
            }
            set
            {
                if (value != compactMode)
                {
                    compactMode = value;
                    OnPropertyChanged("CompactMode");

                    // The label format and rounding depend on compact mode, so the label is
                    // rebuilt after the notification.
                    UpdateIntensityString();
                }
            }
        }

        #endregion

    }
}
