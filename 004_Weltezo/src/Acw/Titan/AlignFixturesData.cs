/*
 * Defines three serializable contracts for fixture alignment. The first is a request that names
 * fixtures, a record mask, a shape id and a programmer pair for reading align data. The second is
 * a request that carries a list of per-fixture cue entries with options, a time stamp, source,
 * playback type, scene and stream. The third is the per-fixture entry, which holds one or two cue
 * data strings and a weight on the first; HasSecondCueData tells which form an entry has. Each
 * type also has a parameterless constructor beside its full one.
 */
using Weltezo.Acw;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.IO;
using System.Linq;

namespace Weltezo.Acw.Titan
{
    [System.Runtime.Serialization.DataContract]
    public class GetAlignDataInformation
    {
        public GetAlignDataInformation() { }

        public GetAlignDataInformation(List<int> fixtureIds, AcwRecordMask mask, int shapeId, AcwProgrammerIdPair programmerIds, bool includeOutput)
        {
            FixtureIds = fixtureIds;
            ProgrammerIds = programmerIds;
            Mask = mask;
            ShapeId = shapeId;
            IncludeOutput = includeOutput;
        }

        /// <summary>
        /// Reduces each AcwFixtureLocation to its Id in list order, keeping duplicates, then chains
        /// to the id-list constructor, with shapeIdFilter becoming ShapeId. A null list makes
        /// Select throw ArgumentNullException.
        /// </summary>
        public GetAlignDataInformation(List<AcwFixtureLocation> fixtures, AcwRecordMask mask, int shapeIdFilter, AcwProgrammerIdPair programmerIds, bool includeOutput)
            : this(fixtures.Select(location => location.Id).ToList(), mask, shapeIdFilter, programmerIds, includeOutput) { }

        [System.Runtime.Serialization.DataMember]
        public List<int> FixtureIds { get; set; }

        [System.Runtime.Serialization.DataMember]
        public AcwProgrammerIdPair ProgrammerIds { get; set; }

        [System.Runtime.Serialization.DataMember]
        public AcwRecordMask Mask { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int ShapeId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool IncludeOutput { get; set; }
    }

    [System.Runtime.Serialization.DataContract]
    public class AlignFixturesInformation
    {
        public AlignFixturesInformation() { }

        /// <summary>
        /// Assigns all eight values as given; AlignData keeps the caller's list rather than a copy.
        /// </summary>
        public AlignFixturesInformation(AcwProgrammerIdPair programmerIds, List<AlignFixturesCueInformation> alignData, AlignOptions alignOptions, TimeSpan timeStamp, AcwControlSource source, AcwPlaybackType playbackType, int sceneId, AcwOutputStream stream)
        {
            ProgrammerIds = programmerIds;
            AlignData = alignData;
            AlignOptions = alignOptions;
            TimeStamp = timeStamp;
            Source = source;
            PlaybackType = playbackType;
            SceneId = sceneId;
            Stream = stream;
        }

        [System.Runtime.Serialization.DataMember]
        public AcwProgrammerIdPair ProgrammerIds { get; set; }

        [System.Runtime.Serialization.DataMember]
        public List<AlignFixturesCueInformation> AlignData { get; set; }

        [System.Runtime.Serialization.DataMember]
        public AlignOptions AlignOptions { get; set; }

        [System.Runtime.Serialization.DataMember]
        public TimeSpan TimeStamp { get; set; }

        [System.Runtime.Serialization.DataMember]
        public AcwControlSource Source { get; set; }

        [System.Runtime.Serialization.DataMember]
        public AcwPlaybackType PlaybackType { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int SceneId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public AcwOutputStream Stream { get; set; }
    }

    [System.Runtime.Serialization.DataContract]
    public class AlignFixturesCueInformation
    {
        public AlignFixturesCueInformation() { }

        /// <summary>
        /// Single-cue form: SecondCueData stays null, so HasSecondCueData is false, and
        /// FirstCueWeight is set to 1.0f.
        /// </summary>
        public AlignFixturesCueInformation(int fixtureId, string cueData)
        {
            FixtureId = fixtureId;
            FirstCueData = cueData;
            FirstCueWeight = 1.0f;
        }

        /// <summary>
        /// The weight is stored as given with no range check, so 0.25f stays 0.25f.
        /// </summary>
        public AlignFixturesCueInformation(int fixtureId, string firstCueData, string secondCueData, float weight)
        {
            FixtureId = fixtureId;
            FirstCueData = firstCueData;
            SecondCueData = secondCueData;
            FirstCueWeight = weight;
        }

        [System.Runtime.Serialization.DataMember]
        public int FixtureId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string FirstCueData { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string SecondCueData { get; set; }

        /// <summary>
        /// Computed and not a DataMember, so it is rebuilt from SecondCueData after
        /// deserialization. Null, empty or whitespace-only text such as "  " all count as no second
        /// cue, even when the two-cue constructor was used.
        /// </summary>
        public bool HasSecondCueData
        {
            get
            {
                return !string.IsNullOrWhiteSpace(SecondCueData);
            }
        }

        [System.Runtime.Serialization.DataMember]
        public float FirstCueWeight { get; set; }
    }
}
