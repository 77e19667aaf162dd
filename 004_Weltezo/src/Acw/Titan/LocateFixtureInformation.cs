/*
 * Bundles the inputs of a locate operation as data contract members: the target fixtures, the
 * attribute-group mask, the programmer and palette id pairs, the scene, the programmer fade data
 * and the output stream.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Class passed to Locate code.
    /// </summary>
    [DataContract()]
    public class LocateFixtureInformation
    {
        /// <summary>
        /// Assigns each argument as given, with no checks or copies, so the lists stay shared with
        /// the caller and a lazy FixtureIds sequence is only enumerated when it is read.
        /// </summary>
        public LocateFixtureInformation(IEnumerable<int> fixtureIds, AcwRecordMask mask, AcwProgrammerIdPair programmerIds, AcwPaletteIdPair locatePaletteIds, int sceneId, List<FadeInformation> programmerFireInfo, AcwOutputStream stream)
        {
            FixtureIds = fixtureIds;
            Mask = mask;
            ProgrammerIds = programmerIds;
            LocatePaletteIds = locatePaletteIds;
            SceneId = sceneId;
            ProgrammerFireInfo = programmerFireInfo;
            Stream = stream;
        }

        [DataMember()]
        public IEnumerable<int> FixtureIds { get; set; }

        [DataMember()]
        public AcwRecordMask Mask { get; set; }

        [DataMember()]
        public AcwProgrammerIdPair ProgrammerIds { get; set; }

        [DataMember()]
        public AcwPaletteIdPair LocatePaletteIds { get; set; }

        [DataMember()]
        public int SceneId { get; set; }

        [DataMember()]
        public List<FadeInformation> ProgrammerFireInfo { get; set; }

        [DataMember()]
        public AcwOutputStream Stream { get; set; }
    }
}
