using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A programmer's playback, with its rate: speed in BPM, speed multiplier, speed source (an
    /// AcwSpeedSource value) and which of these are tagged into the programmer.
    /// </summary>
    [DataContract]
    public class PlaybackProgrammerInformation : PlaybackInformation
    {
        [DataMember]
        public float Bpm { get; set; }

        [DataMember]
        public double SpeedMultiplier { get; set; }

        [DataMember]
        public int SpeedSource { get; set; }

        [DataMember]
        public AcwProgrammerRateSettings RateSettingsInProgrammer { get; set; }
    }
}
