using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A recorded cue: its number, mode and notes, the fixtures it holds, its timecode time and
    /// curve.
    /// </summary>
    [DataContract]
    public class PlaybackCueInformation : IExtensibleDataObject
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public float CueNumber { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Notes { get; set; }

        [DataMember]
        public AcwCueMode Mode { get; set; }

        [DataMember]
        public List<AcwFixtureLocation> FixturesInThisCue { get; set; }

        [DataMember]
        public TimeSpan TimecodeTime { get; set; }

        [DataMember]
        public int Curve { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
