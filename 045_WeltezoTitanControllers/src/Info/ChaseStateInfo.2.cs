/*
 * Chase playback state on top of the stepped playback state: the chase information, a speed value
 * and the units it is given in, which default to BPM. FormatChaseSpeed turns a speed into display
 * text. BPM is shown as a whole number, for example 119.6 as "120 BPM", and any other unit as
 * seconds with two decimals, for example 0.5 as "0.50s".
 */
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Info
{
    public class ChaseStateInfo : SteppedPlaybackStateInfo
    {
        private PlaybackChaseInformation chaseInfo;

        public PlaybackChaseInformation ChaseInfo
        {
            get { return this.chaseInfo; }
            set { this.chaseInfo = value; }
        }

        private TempoUnitsSettings speedUnits = TempoUnitsSettings.BPM;
        public TempoUnitsSettings SpeedUnits
        {
            get { return this.speedUnits; }
            set { this.speedUnits = value; }
        }

        private float speed = 0.0f;

        public float Speed
        {
            get { return this.speed; }
            set { this.speed = value; }
        }

        public static string FormatChaseSpeed(float speed, TempoUnitsSettings units)
        {
            if (units == TempoUnitsSettings.BPM)
            {
                return string.Format("{0:0} BPM", speed);
            }
            else
            {
                return string.Format("{0:0.00}s", speed);
            }
        }
    }
}
