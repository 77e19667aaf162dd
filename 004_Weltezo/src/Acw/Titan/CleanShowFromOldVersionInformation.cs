/*
 * Carries the inputs for cleaning show data from an earlier show file version. These are the
 * version number, the fixtures involved, several int-keyed maps relating cues, playbacks, playback
 * types and shape ids, a time stamp and a whole-show flag. The single constructor assigns every
 * argument unchanged.
 */
using Weltezo.Acw;
using System;
using System.Collections.Generic;
namespace Weltezo.Acw.Titan
{
    [System.Runtime.Serialization.DataContract]
    public class CleanShowFromOldVersionInformation
    {
        /// <summary>
        /// There is no parameterless constructor, and DataContractSerializer does not need one
        /// because it creates the object without running constructors. All dictionaries and
        /// sequences are stored by reference, so later changes by the caller are visible here.
        /// </summary>
        public CleanShowFromOldVersionInformation(int showFileVersion, IEnumerable<int> fixtureIds, Dictionary<int, int> playbackCuesToClean, Dictionary<int, AcwPlaybackType> playbackIdToPlaybackType, Dictionary<int, int> paletteCueIdToPlaybackId, TimeSpan timeStamp, Dictionary<int, IEnumerable<int>> cueIdToShapeIds, bool cleanWholeShow)
        {
            ShowFileVersion = showFileVersion;
            FixtureIds = fixtureIds;
            PlaybackCuesToClean = playbackCuesToClean;
            PlaybackIdToPlaybackType = playbackIdToPlaybackType;
            PaletteCueIdToPlaybackId = paletteCueIdToPlaybackId;
            TimeStamp = timeStamp;
            CueIdToShapeIds = cueIdToShapeIds;
            CleanWholeShow = cleanWholeShow;
        }

        [System.Runtime.Serialization.DataMember]
        public int ShowFileVersion { get; set; }

        [System.Runtime.Serialization.DataMember]
        public IEnumerable<int> FixtureIds { get; set; }

        [System.Runtime.Serialization.DataMember]
        public Dictionary<int, int> PlaybackCuesToClean { get; set; }

        [System.Runtime.Serialization.DataMember]
        public Dictionary<int, AcwPlaybackType> PlaybackIdToPlaybackType { get; set; }

        [System.Runtime.Serialization.DataMember]
        public Dictionary<int, int> PaletteCueIdToPlaybackId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public TimeSpan TimeStamp { get; set; }

        [System.Runtime.Serialization.DataMember]
        public Dictionary<int, IEnumerable<int>> CueIdToShapeIds { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool CleanWholeShow { get; set; }
    }
}
