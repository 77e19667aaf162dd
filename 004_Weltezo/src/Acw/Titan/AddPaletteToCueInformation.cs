/*
 * Carries the arguments of one add-palette-to-cue request as a serializable data contract. The
 * constructor copies eleven values into public properties, and each property is marked DataMember
 * so DataContractSerializer writes and reads it. No method acts on the data; the class only holds
 * it while it is passed between callers.
 */
using System.Collections.Generic;
namespace Weltezo.Acw.Titan
{
    [System.Runtime.Serialization.DataContract]
    public class AddPaletteToCueInformation
    {
        /// <summary>
        /// Assigns each argument as given, with no checks, so null collections or options are
        /// accepted. FixtureIds and ShapeIds keep the caller's own instances, so later changes by
        /// the caller show up here.
        /// </summary>
        public AddPaletteToCueInformation(IEnumerable<int> fixtureIds, AcwPlaybackIdPair playback, AcwPlaybackType cueType, AcwPaletteIdPair palette, int sceneId, AcwUpdateCueOptions options, bool userApplied, Dictionary<int, int> shapeIds, AcwTimeSpan fadeTime, AcwOutputStream stream, AcwShapeTaggedProperty taggedShapeMasterProperties)
        {
            FixtureIds = fixtureIds;
            Playback = playback;
            CueType = cueType;
            Palette = palette;
            SceneId = sceneId;
            Options = options;
            UserApplied = userApplied;
            ShapeIds = shapeIds;
            FadeTime = fadeTime;
            Stream = stream;
            TaggedShapeMasterProperties = taggedShapeMasterProperties;
        }

        /// <summary>
        /// Typed as IEnumerable&lt;int&gt;, so a lazy sequence from the caller runs again each time
        /// it is read, including when it is serialized.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public IEnumerable<int> FixtureIds { get; set; }

        [System.Runtime.Serialization.DataMember]
        public AcwPlaybackIdPair Playback { get; set; }

        [System.Runtime.Serialization.DataMember]
        public AcwPlaybackType CueType { get; set; }

        [System.Runtime.Serialization.DataMember]
        public AcwPaletteIdPair Palette { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int SceneId { get; set; }

        [System.Runtime.Serialization.DataMember]
        public AcwUpdateCueOptions Options { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool UserApplied { get; set; }

        [System.Runtime.Serialization.DataMember]
        public Dictionary<int, int> ShapeIds { get; set; }

        [System.Runtime.Serialization.DataMember]
        public AcwTimeSpan FadeTime { get; set; }

        [System.Runtime.Serialization.DataMember]
        public AcwOutputStream Stream { get; set; }

        [System.Runtime.Serialization.DataMember]
        public AcwShapeTaggedProperty TaggedShapeMasterProperties { get; set; }
    }
}
