/*
 * Abstract base for playback handles that step through a list of cues. Each refresh fills in three
 * steps. FillStateInfo takes the cue list, FillPlaybackInfo the legend, and FillLivePlaybackInfo
 * resolves the live and next cue ids through Info.CueIdMap and finds their runtime records in
 * ActiveCuesInfo. It also sets progress, attribute mask and step number. The cue setters push each
 * change into two child StepViewModels made in the constructor, so the current and next step views
 * follow the parent's selection. GetDashboardItems adds status badges for manual fade, blind,
 * priority, HTP crossfade, disabled links and speed and size masters.
 */
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Language = Weltezo.Menus.Language;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Screens.Touch.ViewModels
{
    public abstract class SteppedPlaybackHandleViewModel : PlaybackHandleViewModel
    {
        /// <summary>
        /// The badge objects below are static, so every instance shares them and adds the same
        /// objects to its dashboard lists.
        /// </summary>
        [Language.UseTranslatableString("EditorScreen.Dashboard", "Manual")]
        private static readonly DashboardItem DashboardInManual = new DashboardItem(DashboardItem.ItemType.InManualFade, "Manual", null);

        [Language.UseTranslatableString("EditorScreen.Dashboard", "Blind")]
        private static readonly DashboardItem DashboardBlind = new DashboardItem(DashboardItem.ItemType.InStreamBlind, "Blind", null);

        [Language.UseTranslatableString("EditorScreen.Dashboard", "XF HTP")]
        private static readonly DashboardItem DashboardCrossfadeHTP = new DashboardItem(DashboardItem.ItemType.ModeAlert, "XF HTP", null);

        [Language.UseTranslatableString("EditorScreen.Dashboard", "Snap")]
        protected static readonly DashboardItem DashboardSnap = new DashboardItem(DashboardItem.ItemType.ModeWarning, "Snap", null);

        [Language.UseTranslatableString("EditorScreen.Dashboard", "Links")]
        protected static readonly DashboardItem DashboardLinksDisabled = new DashboardItem(DashboardItem.ItemType.ModeDisabled, "Links", null);

        [Language.UseTranslatableString("EditorScreen.Dashboard", "TC")]
        protected class PlaybackPriorityDashboardItem : DashboardItem
        {
            /// <summary>
            /// Label "P:" plus a short priority text, with the colour type chosen from the same
            /// priority value.
            /// </summary>
            public PlaybackPriorityDashboardItem(int priorityValue)
                : base(PriorityType(priorityValue), "P:", PriorityText(priorityValue))
            {
                
            }

            /// <summary>
            /// Maps the four named priorities to short text; any other value is shown as its
            /// decimal number.
            /// </summary>
            protected static string PriorityText(int priorityValue)
            {
                switch ((AcwDefaultPlaybackPriorities)priorityValue)
                {
                    case AcwDefaultPlaybackPriorities.LowPriority:
                        return "Low";
                    case AcwDefaultPlaybackPriorities.HighPriority:
                        return "HI";
                    case AcwDefaultPlaybackPriorities.ProgrammerPriority:
                        return "PROG";
                    case AcwDefaultPlaybackPriorities.VeryHigh:
                        return "V HI";
                    default:
                        return priorityValue.ToString();
                }
            }

            /// <summary>
            /// Only LowPriority is an alert. All other values, unknown ones included, are warnings.
            /// MediumPriority never reaches here because GetDashboardItems skips it.
            /// </summary>
            protected static DashboardItem.ItemType PriorityType(int priorityValue)
            {
                if (priorityValue == (int)AcwDefaultPlaybackPriorities.LowPriority)
                    return DashboardItem.ItemType.ModeAlert;
                return DashboardItem.ItemType.ModeWarning;
            }
        }

        public StepViewModel CurrentCueViewModel { get { return this.currentCueViewModel; } }
        public StepViewModel NextCueViewModel { get { return this.nextCueViewModel; } }

        /// <summary>
        /// Created once in the constructor and never replaced, so the cue setters use them without
        /// null checks.
        /// </summary>
        private readonly StepViewModel currentCueViewModel;
        private readonly StepViewModel nextCueViewModel;

        private SteppedPlaybackState state;

        private int cueProgress;

        /// <summary>
        /// -1 is the value FillLivePlaybackInfo uses when there is no current cue.
        /// </summary>
        private float stepNumber = -1;
        private PlaybackCueInformation currentCue;
        private PlaybackCueInformation nextCue;
        private LivePlayBackCueInformation currentCueLive;
        private LivePlayBackCueInformation nextCueLive;
        /// <summary>
        /// Starts as an empty list. It becomes null after OnDispose, or if Info.Cues is null, and
        /// CuesCount then reports -1.
        /// </summary>
        private List<PlaybackCueInformation> cues = new List<PlaybackCueInformation>();

        public SteppedPlaybackHandleViewModel()
        {
            this.currentCueViewModel = new StepViewModel(this, true);
            this.nextCueViewModel = new StepViewModel(this, false);
        }

        public virtual bool HandleStepTotalTimeIsAccurate { get { return true; } }

        protected override void FillStateInfo()
        {
            // Cues compares by reference, so notifications fire only when a different list
            // instance is assigned, not when the same list changes in place.
            this.Cues = this.Info.Cues;
            base.FillStateInfo();
        }

        protected override void FillPlaybackInfo()
        {
            PlaybackInformation playbackInformation = this.Info.PlaybackInfo;
            if (playbackInformation != null)
            {
                // A null or empty name gives an empty legend.
                this.Legend = !string.IsNullOrEmpty(playbackInformation.Name) ? playbackInformation.Name : string.Empty;
            }
            base.FillPlaybackInfo();
        }

        protected override void FillLivePlaybackInfo()
        {
            LivePlaybackInformation handleInformation = this.Info.LivePlaybackInfo;

            if (handleInformation != null)
            {
                var hasLiveCue = false;
                var hasNextCue = false;
                // An id missing from CueIdMap, such as the 0 or negative ids used for no cue,
                // clears both the cue and its live record.
                if (this.Info.CueIdMap.ContainsKey(handleInformation.LiveCue))
                {
                    CurrentCue = this.Info.CueIdMap[handleInformation.LiveCue];
                    hasLiveCue = true;
                }
                else
                {
                    CurrentCue = null;
                    CurrentCueLive = null;
                }

                if (this.Info.CueIdMap.ContainsKey(handleInformation.NextCue))
                {
                    NextCue = this.Info.CueIdMap[handleInformation.NextCue];
                    hasNextCue = true;
                }
                else
                {
                    NextCue = null;
                    NextCueLive = null;
                }

                // One pass over the active cues. Each flag is cleared when its record is found,
                // and the loop stops once both are found. Example: live 5, next 6 and active ids
                // [3, 5, 6, 9] stop before 9. When the live and next ids are equal, only
                // CurrentCueLive is set, because of the else-if.
                if ((hasNextCue || hasLiveCue) && handleInformation.ActiveCuesInfo != null)
                {
                    foreach (var info in handleInformation.ActiveCuesInfo)
                    {
                        if (!(hasNextCue || hasLiveCue))
                        {
                            break;
                        }


                        if (info.CueId == handleInformation.LiveCue)
                        {
                            CurrentCueLive = info;
                            hasLiveCue = false;
                        }
                        else if (info.CueId == handleInformation.NextCue)
                        {
                            NextCueLive = info;
                            hasNextCue = false;
                        }
                    }
                    // A flag still set means the cue resolved in the map but has no active record,
                    // so its live info is cleared. When ActiveCuesInfo is null, the live records
                    // of resolved cues are left as they were.
                    if (hasNextCue)
                        NextCueLive = null;
                    if (hasLiveCue)
                        CurrentCueLive = null;
                }

                if (this.CurrentCueViewModel != null)
                {
                    this.CurrentCueViewModel.UnderManualCrossfadeControl = handleInformation.MultipleCuesLiveCueState == Acw.Titan.LiveCueState.FadeManual;
                }
                // Scales the fraction to a percent and truncates, for example 0.456 gives 45. The
                // CueProgress setter clamps to 0..100, so 1.2 becomes 100.
                CueProgress = (int)(handleInformation.CueProgress * 100f);

            }
            else
            {
                // Without live playback info, every cue field is cleared and progress returns to
                // 0.
                this.CurrentCue = null;
                this.CurrentCueLive = null;
                this.NextCue = null;
                this.NextCueLive = null;
                CueProgress = 0;
            }
            // The mask follows the next cue and the step number follows the current cue, with 0
            // and -1 when there is none.
            this.AttributeMask = NextCue == null ? 0 : NextCue.AttributeGroups;
            this.StepNumber = CurrentCue == null ? -1 : CurrentCue.CueNumber;
            base.FillLivePlaybackInfo();
        }

        [Language.UseTranslatableString("EditorScreen.Dashboard", "Rate")]
        [Language.UseTranslatableString("EditorScreen.Dashboard", "BPM")]
        [Language.UseTranslatableString("EditorScreen.Dashboard", "Size")]
        [Language.UseTranslatableString("EditorScreen.Dashboard", "L. Clk")]
        protected override List<DashboardItem> GetDashboardItems()
        {
            List<DashboardItem> list = base.GetDashboardItems();
            // Info.LivePlaybackInfo and Info.PlaybackInfo are dereferenced without checks, so both
            // must be present here.
            if (this.Info.LivePlaybackInfo.MultipleCuesLiveCueState == Acw.Titan.LiveCueState.FadeManual)
            {
                list.Add(DashboardInManual);
            }

            if(Info.PlaybackInfo.Blind)
            {
                list.Add(DashboardBlind);
            }


            // Medium priority is the unmarked default; any other value adds a priority badge.
            if(Info.PlaybackInfo.Priority != (int)AcwDefaultPlaybackPriorities.MediumPriority)
            {
                list.Add(new PlaybackPriorityDashboardItem(Info.PlaybackInfo.Priority));
            }

            if(Info.PlaybackInfo.XFadeHTP)
            {
                list.Add(DashboardCrossfadeHTP);
            }

            // Comparing with true makes this false when Info is not SteppedPlaybackStateInfo.
            if(((Info as SteppedPlaybackStateInfo)?.CueLinksDisabled) == true)
            {
                list.Add(DashboardLinksDisabled);
            }

            if (Info.PlaybackInfo.SpeedSource.Type == AcwMasterType.RateMaster)
            {
                // The speed source index counts from 0 and is shown from 1: index 0 displays
                // "Rate" with "1".
                list.Add(new DashboardItem(DashboardItem.ItemType.AssignmentDescriptor, "Rate", (Info.PlaybackInfo.SpeedSource.Index + 1).ToString()));
            }

            if (Info.PlaybackInfo.SpeedSource.Type == AcwMasterType.LargeWheel)
            {
                // The large wheel carries no number, so the badge has no value text.
                list.Add(new DashboardItem(DashboardItem.ItemType.AssignmentDescriptor, "L. Clk", null));
            }
            if (Info.PlaybackInfo.SpeedSource.Type == AcwMasterType.BPMMaster)
            {
                list.Add(new DashboardItem(DashboardItem.ItemType.AssignmentDescriptor, "BPM", (Info.PlaybackInfo.SpeedSource.Index + 1).ToString()));
            }
            // Local (0) means no size master. The master's number (Size1 is 1) is shown as it is,
            // without the +1 applied to speed sources.
            if (Info.SizeSource > 0)
            {
                list.Add(new DashboardItem(DashboardItem.ItemType.AssignmentDescriptor, "Size", ((int)Info.SizeSource).ToString()));
            }

            return list;
        }

        public float StepNumber
        {
            get
            {
                return this.stepNumber;
            }
            set
            {
                if (this.stepNumber != value)
                {
                    this.stepNumber = value;
                    this.OnPropertyChanged("StepNumber");
                }
            }
        }
        public virtual SteppedPlaybackState State
        {
            get
            {
                return this.state;
            }
            set
            {
                if (this.state != value)
                {
                    this.state = value;
                    this.OnPropertyChanged("State");
                }
            }
        }
        public int CueProgress
        {
            get
            {
                return this.cueProgress;
            }
            set
            {
                if (cueProgress != value)
                {
                    // Stores the value clamped to 0..100, so -5 is stored as 0 and 150 as 100.
                    this.cueProgress = Math.Min(100, Math.Max(0, value));
                    this.OnPropertyChanged("CueProgress");
                }
            }
        }
        public List<PlaybackCueInformation> Cues
        {
            get { return this.cues; }
            set
            {
                if (this.cues != value)
                {
                    this.cues = value;
                    this.OnPropertyChanged("Cues");
                    // CuesCount is derived from the list, so it is notified with it.
                    this.OnPropertyChanged("CuesCount");
                }
            }
        }
        public int CuesCount
        {
            get
            {
                // -1 tells a missing list apart from an empty one, which gives 0.
                if (this.cues != null)
                    return Cues.Count;
                return -1;
            }
        }
        public PlaybackCueInformation CurrentCue
        {
            get { return this.currentCue; }
            set
            {
                if (currentCue != value)
                {
                    this.currentCue = value;
                    OnPropertyChanged("CurrentCue");
                    // Pushes the new cue into the current step view model after notifying. Only a
                    // changed reference reaches here.
                    this.CurrentCueViewModel.CueInfo = value;
                }
            }
        }
        public PlaybackCueInformation NextCue
        {
            get { return this.nextCue; }
            set
            {
                if (this.nextCue != value)
                {
                    this.nextCue = value;
                    // The new cue is stored before FillFadeTimes runs, and TimesDisplayCue below
                    // returns this field.
                    this.FillFadeTimes();
                    this.OnPropertyChanged("NextCue");
                    // NextCueViewModel is the same object every time; it is re-notified so
                    // bindings through it refresh.
                    this.OnPropertyChanged("NextCueViewModel");
                    this.NextCueViewModel.CueInfo = value;
                }
            }
        }
        public LivePlayBackCueInformation CurrentCueLive
        {
            get { return this.currentCueLive; }
            set
            {
                if (currentCueLive != value)
                {
                    this.currentCueLive = value;
                    OnPropertyChanged("CurrentCueLive");
                    this.CurrentCueViewModel.LiveInfo = value;
                }
            }
        }
        public LivePlayBackCueInformation NextCueLive
        {
            get { return this.nextCueLive; }
            set
            {
                if (this.nextCueLive != value)
                {
                    this.nextCueLive = value;
                    OnPropertyChanged("NextCueLive");
                    this.NextCueViewModel.LiveInfo = value;
                }
            }
        }

        protected override PlaybackCueInformation TimesDisplayCue
        {
            get
            {
                // Fade times are shown for the next cue, not the live one.
                return this.nextCue;
            }
        }

        protected override void OnDispose()
        {
            try
            {
                // Clearing Cues raises Cues and CuesCount. The finally block makes base.OnDispose
                // run even if a handler of those notifications throws.
                this.Cues = null;
            }
            finally
            {
                base.OnDispose();
            }
        }
    }
}
