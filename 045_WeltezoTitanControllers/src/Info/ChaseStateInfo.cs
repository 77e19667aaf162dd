using Weltezo.Titan.Controllers.Editor.HandleOptions;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Playback state.
    /// </summary>
    public class ChaseStateInfo : SteppedPlaybackStateInfo
    {

        /// <summary>
        /// Gets the playback chase information.
        /// </summary>
        /// <value>The playback chase information.</value>
        public PlaybackChaseInformation ChaseInfo
        {
            get { return this.chaseInfo; }
            set 
            {
                // Setting the chase information raises no Updated.
                this.chaseInfo = value;
            }
        }

        /// <summary>
        /// Gets/sets the speed in units (typically BPM, but could be seconds)
        /// </summary>
        /// <value></value>
        public TempoUnitsSettings SpeedUnits
        {
            get { return this.speedUnits; } 
            set { this.speedUnits = value; }
        }

        /// <summary>
        /// Update the speed of playback as in BPM or Seconds
        /// </summary>
        public float Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        /// <summary>
        /// Chases start in BPM until a unit is assigned.
        /// </summary>
        private TempoUnitsSettings speedUnits = TempoUnitsSettings.BPM;

        private float speed;

        /// <summary>
        /// Formats a chase speed for display.
        /// </summary>
        /// <returns>The formatted speed.</returns>
        public static string FormatChaseSpeed(float speed, TempoUnitsSettings units, bool showUnits)
        {
            if (units == TempoUnitsSettings.BPM)
            {
                // BPM is shown with at most one decimal and seconds with at most two, using the
                // current culture's separator. For example, 92.5 gives "92.5 BPM", and 0.25 with
                // seconds gives "0.25 s".
                return string.Format("{0:0.#}{1}", speed, showUnits?" BPM":string.Empty);
            }
            else
            {
                return string.Format("{0:0.##}{1}", speed, showUnits ? " s" : string.Empty);

            }
        }

        /// <summary>
        /// Play Order of the chase
        /// </summary>
        [HandleOptionLink("HandleOptions.Chases.PlayOrder")]
        public AcwChasePlayOrder PlayOrder
        {
            // Each handle option below falls back to a fixed default while no chase information is
            // set, so the handle options can be read before data arrives.
            get { return this.ChaseInfo != null ? this.ChaseInfo.PlayOrder : default(AcwChasePlayOrder); }
        }

        /// <summary>
        /// Linking policy
        /// </summary>
        [HandleOptionLink("HandleOptions.Chases.Linking")]
        public AcwChaseGlobalLink Linking
        {
            get { return this.ChaseInfo != null ? this.ChaseInfo.GlobalLink : AcwChaseGlobalLink.All; }
        }

        /// <summary>
        /// Global cross fade
        /// </summary>
        [HandleOptionLink("HandleOptions.Chases.XFade")]
        public float XFade
        {
            get { return this.ChaseInfo != null ? this.ChaseInfo.XFade : 1.0f; }
        }

        /// <summary>
        /// Chase speed multiplier
        /// </summary>
        [HandleOptionLink("HandleOptions.Chases.SpeedMultiplier")]
        public double SpeedMultiplier
        {
            // The float default is widened to double; 1.0 means normal speed.
            get { return this.ChaseInfo != null ? this.ChaseInfo.SpeedMultiplier : 1.0f; }
        }
        private PlaybackChaseInformation chaseInfo;
    }
}
