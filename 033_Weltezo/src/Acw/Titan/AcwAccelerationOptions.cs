using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Acceleration applied to a fixture's movement from the wheels: how sensitive the wheels are,
    /// and the pan and tilt thresholds (seconds) when thresholds are used.
    /// </summary>
    [DataContract]
    public class AcwAccelerationOptions
    {
        /// <summary>No acceleration.</summary>
        public static readonly AcwAccelerationOptions None = new AcwAccelerationOptions();

        [DataMember]
        public bool Enabled { get; set; }

        [DataMember]
        public float Sensitivity { get; set; }

        [DataMember]
        public bool UseThresholds { get; set; }

        [DataMember]
        public double PanThreshold { get; set; }

        [DataMember]
        public double TiltThreshold { get; set; }
    }
}
