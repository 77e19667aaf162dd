using System.Runtime.Serialization;

namespace Weltezo.Acw.UsbExpert {

    /// <summary>
    /// Indicates the velocity and time passed
    /// </summary>
    [DataContract]
    public class WheelVelocityValue : PanelItemValue {
        public WheelVelocityValue() {}

        /// <summary>
        /// The base value is fixed at zero; the data travels in Velocity and Duration.
        /// </summary>
        public WheelVelocityValue(int panelId, int itemId, float velocity, float duration)
            : base( panelId, itemId, 0 ) {
            // Velocity is taken over Duration; velocity times duration gives the distance, so 2.0
            // over 0.5 is 1.0.
            Velocity = velocity;
            Duration = duration;
        }

        /// <summary>
        /// Indicates the velocity of chosen wheel for determining its timed acceleration
        /// </summary>
        [DataMember]
        public float Velocity {
            get;
            set;
        }

        /// <summary>
        /// Indicates the length of time within which the specified velocity occurred
        /// </summary>
        [DataMember]
        public float Duration {
            get;
            set;
        }
    }
}
