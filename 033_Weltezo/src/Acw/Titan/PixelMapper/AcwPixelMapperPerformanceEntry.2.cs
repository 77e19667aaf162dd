using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.PixelMapper
{
    /// <summary>
    /// Stores performance data for each loop of the caculation engine.
    /// </summary>
    [DataContract]
    public class AcwPixelMapperPerformanceEntry
    {
        /// <summary>
        /// The time since the last update cycle was completed.
        /// </summary>
        [DataMember]
        public TimeSpan TimeStamp { get; set; }

        /// <summary>
        /// The elapsed time to complete the update cycle.
        /// </summary>
        [DataMember]
        public TimeSpan CycleTime { get; set; }

        /// <summary>
        /// The elapsed time to complete the working phase of the update cycle.
        /// </summary>
        [DataMember]
        public TimeSpan WorkTime { get; set; }

        /// <summary>
        /// The elapsed time to complete the render of the update cycle.
        /// </summary>
        [DataMember]
        public TimeSpan RenderTime { get; set; }

        /// <summary>
        /// The elapsed time it took to update the effect output and then to determine pixel output. 
        /// </summary>
        [DataMember]
        public TimeSpan UpdateTime { get; set; }
    }
}
