/*
 * Carries a request to copy cue data between two cues. It holds the fixtures involved, the source
 * and destination cue ids, an overwrite mode, whether tracked values are copied, a previous cue id
 * and the destination playback type. The constructor assigns each value unchanged.
 */
using Weltezo.Acw;
using System.Collections.Generic;
namespace Weltezo.Acw.Titan
{
    [System.Runtime.Serialization.DataContract]
    public class CopyCueInformation
    {
        /// <summary>
        /// FixtureIds keeps the caller's sequence, so a lazy query runs again each time it is
        /// enumerated, including during serialization.
        /// </summary>
        public CopyCueInformation(IEnumerable<int> fixtureIds, int sourceCueId, int destCueId, AcwOverwriteMode mode, bool copyTrackedValues, int previousCueId, AcwPlaybackType destPlaybackType)
        {
            FixtureIds = fixtureIds;
            SourceCueId = sourceCueId;
            DestCueId = destCueId;
            Mode = mode;
            CopyTrackedValues = copyTrackedValues;
            PreviousCueId = previousCueId;
            DestPlaybackType = destPlaybackType;
        }

        [System.Runtime.Serialization.DataMember]
        public IEnumerable<int> FixtureIds { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int SourceCueId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int DestCueId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public AcwOverwriteMode Mode { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool CopyTrackedValues { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int PreviousCueId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public AcwPlaybackType DestPlaybackType { get; set; }
    }
}
