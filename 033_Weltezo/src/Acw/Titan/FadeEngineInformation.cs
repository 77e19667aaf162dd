using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The performance of a fade engine over its last sampling period: the shortest, mean and
    /// longest time of a processing cycle and of a fade update.
    /// </summary>
    [DataContract]
    public class FadeEngineInformation
    {
        [DataMember]
        public TimeSpan MinCycleTime { get; set; }

        [DataMember]
        public TimeSpan MeanCycleTime { get; set; }

        [DataMember]
        public TimeSpan MaxCycleTime { get; set; }

        [DataMember]
        public TimeSpan MinUpdateFadeTime { get; set; }

        [DataMember]
        public TimeSpan MeanUpdateFadeTime { get; set; }

        [DataMember]
        public TimeSpan MaxUpdateFadeTime { get; set; }
    }
}
