
namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// Holds specific control information
    /// </summary>
    public class ControlInformationBag
    {
        /// <summary>
        /// Gets or sets the working level
        /// </summary>
        public WorkingLevelState Level { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not this value
        /// is being tracked
        /// </summary>
        public TrackingState TrackingState { get; set; }

        /// <summary>
        /// Gets or sets the park back state
        /// </summary>
        public ParkBackState ParkBackState { get; set; }

        /// <summary>
        /// Gets or sets the time direction
        /// </summary>
        public Direction Direction { get; set; }
    }
}
