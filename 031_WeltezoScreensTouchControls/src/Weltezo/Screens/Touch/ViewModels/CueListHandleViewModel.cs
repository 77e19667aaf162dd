/*
 * Stepped playback view model specialised for cue lists. It adds a timecode flag read from the cue
 * list info and sets up a default next cue when nothing is live. It reports fader levels for
 * effect speed and manual crossfade, including the AB output stream when one is loaded. It also
 * adds Track and MID dashboard badges from the playback and cue list settings. All other behaviour
 * comes from SteppedPlaybackHandleViewModel.
 */
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Language = Weltezo.Menus.Language;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Screens.Touch.ViewModels
{
    public class CueListHandleViewModel : SteppedPlaybackHandleViewModel
    {
        private bool timecodeEnabled;

        public CueListHandleViewModel()
        {
            
        }

        protected Weltezo.Titan.Controllers.Info.CueListStateInfo CueListStateInfo
        {
            get
            {
                // Null when the handle's info is not CueListStateInfo.
                return this.Info as Weltezo.Titan.Controllers.Info.CueListStateInfo;
            }
        }
        protected override void FillPlaybackInfo()
        {
            base.FillPlaybackInfo();
            // A null anywhere in the chain gives false, so the flag is cleared rather than left
            // stale.
            TimecodeEnabled = CueListStateInfo?.CueListInfo?.Timecode??false;
        }
        public override bool TimecodeEnabled
        {
            set
            {
                if (timecodeEnabled != value)
                {
                    this.timecodeEnabled = value;
                    this.OnPropertyChanged("TimecodeEnabled");
                }
            }

            get
            {
                return timecodeEnabled;
            }
        }

        protected override void FillLivePlaybackInfo()
        {
            LivePlaybackInformation handleInformation = this.Info.LivePlaybackInfo;

            if (handleInformation != null)
            {
                // A live cue id of zero or below is treated as no live cue, so progress and the
                // current cue are reset.
                if (handleInformation.LiveCue <= 0)
                {
                    this.CueProgress = 0;
                    this.CurrentCue = null;
                    //Displaying the next cue only if no cue is live
                    if (handleInformation.NextCue <= 0)
                    {
                        // Enumerable.Min picks the smallest cue by the type's own comparison; an
                        // empty list gives null.
                        this.NextCue = Cues.Count > 0 ? this.Cues.Min() : null;
                    }
                }
            }

            base.FillLivePlaybackInfo();
        }

        protected override StreamValueMultiplexer<float> GetFaderLevel(Weltezo.Titan.Controllers.Handles.HandleFaderMode mode)
        {
            switch (mode)
            {
                case HandleFaderMode.EffectSpeed:
                    // EffectSpeed mode shows the effect speed multiplier, or 0 when the live info is not
                    // cue list live info.
                    return new StreamValueMultiplexer<float>((Info?.LivePlaybackInfo as LiveCueListInformation)?.EffectSpeedMultiplier ?? 0f);
                case HandleFaderMode.ManualCrossfade:
                    // The main value comes from the default live playback info. When an AB stream
                    // is loaded, its entry is filled from that stream's own info. Missing info
                    // gives 0 in either case.
                    StreamValueMultiplexer<float> value = new StreamValueMultiplexer<float>(Info?.LivePlaybackInfo?.ManualCrossfadeLevel ?? 0f);
                    if (ABLoaded)
                        value[AcwOutputStream.AB] = Info?.GetLivePlaybackInfo(AcwOutputStream.AB)?.ManualCrossfadeLevel ?? 0f;
                    return value;
            }
            // Every other fader mode uses the base class levels.
            return base.GetFaderLevel(mode);
        }

        [Language.UseTranslatableString("EditorScreen.Dashboard", "Track")]
        [Language.UseTranslatableString("EditorScreen.Dashboard", "MID")]
        protected override List<DashboardItem> GetDashboardItems()
        {
            List<DashboardItem> dashboardItems = base.GetDashboardItems();
            // Info.PlaybackInfo and CueListStateInfo.CueListInfo are dereferenced without checks,
            // so both must be present when dashboard items are built.
            if (!Info.PlaybackInfo.ForwardTracking)
            {
                dashboardItems.Add(new DashboardItem(DashboardItem.ItemType.ModeDisabled, "Track", null));
            }
            var moveInBlack = CueListStateInfo.CueListInfo.MoveInDark;
            // MID is shown for Enabled and EasingOnly; any other move-in-dark mode adds nothing.
            if(moveInBlack ==AcwMoveInDarkMode.Enabled || 
                moveInBlack == AcwMoveInDarkMode.EasingOnly)
            {
                dashboardItems.Add(new DashboardItem(DashboardItem.ItemType.ModeDisabled, "MID", null));
            }
            return dashboardItems;
        }
    }
}
