using Weltezo.Titan.Controllers.Editor.HandleOptions;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Playback state.
    /// </summary>
    public class CueListStateInfo : SteppedPlaybackStateInfo
    {
        private PlaybackCueListInformation cueListInfo;
        /// <summary>
        /// Gets the playback cue list information.
        /// </summary>
        /// <value>The playback cue list information.</value>
        public PlaybackCueListInformation CueListInfo
        {
            get { return this.cueListInfo; }
            // Setting the cue list information raises no Updated.
            set { this.cueListInfo = value; }
        }

        /// <summary>
        /// Forward tracking
        /// </summary>
        [HandleOptionLink("HandleOptions.CueLists.Tracking")]
        public bool Tracking
        {
            // Each option falls back to a fixed default while no cue list information is set.
            get { return this.CueListInfo != null ? this.CueListInfo.ForwardTracking: false; }
        }

        /// <summary>
        /// Effect tracking
        /// </summary>
        [HandleOptionLink("HandleOptions.CueLists.EffectTracking")]
        public AcwPlaybackEffectTracking EffectTracking
        {
            get { return this.CueListInfo != null ? this.CueListInfo.EffectTracking : AcwPlaybackEffectTracking.None; }
        }

        /// <summary>
        /// Move in dark mode
        /// </summary>
        [HandleOptionLink("HandleOptions.CueLists.MoveInDark")]
        public AcwMoveInDarkMode MoveInDark
        {
            get { return this.CueListInfo != null ? this.CueListInfo.MoveInDark : default(AcwMoveInDarkMode); }
        }

        /// <summary>
        /// Timecode source
        /// </summary>
        [HandleOptionLink("HandleOptions.CueLists.TimecodeSource")]
        public AcwTimecodeClock TimecodeSource
        {
            // The raw id is cast straight to the enum, so an id with no matching member comes
            // through as an undefined enum value rather than failing.
            get { return this.CueListInfo != null ? (AcwTimecodeClock)this.CueListInfo.TimecodeId : AcwTimecodeClock.ProTimeClock; }
        }

        /// <summary>
        /// Fader mode
        /// </summary>
        [HandleOptionLink("HandleOptions.CueLists.Mode")]
        public AcwCueListFaderControl FaderMode
        {
            get { return this.CueListInfo != null ? this.CueListInfo.LevelControl : AcwCueListFaderControl.Absolute; }
        }

        /// <summary>
        /// Whether the first cue fires when the cue list is fired
        /// </summary>
        [HandleOptionLink("HandleOptions.CueLists.FireFirstCue")]
        public bool FireFirstCue
        {
            get { return this.CueListInfo != null ? this.CueListInfo.GoOnFire : false; }
        }
    }
}
