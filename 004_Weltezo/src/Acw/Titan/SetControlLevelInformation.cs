/*
 * Describes a request to set one control to a level on a group of fixtures, together with palette,
 * scene, stream and time data. The base class holds the shared fields and has only the implicit
 * parameterless constructor. Each derived class has a single constructor that fills every base
 * field and then its own target: a programmer for one, a playback cue for the other.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    #region SetControlLevelInformation derived Classes

    /// <summary>
    /// Its implicit public constructor leaves every field at its default, so an instance built
    /// directly needs each property set.
    /// </summary>
    [DataContract()]
    public class SetControlLevelInformation
    {
        [DataMember()]
        public IEnumerable<int> FixtureIds { get; set; }

        [DataMember()]
        public TimeSpan TimeStamp { get; set; }

        [DataMember()]
        public int ControlId { get; set; }

        [DataMember()]
        public ControlValue Level { get; set; }

        [DataMember()]
        public AcwPaletteIdPair PaletteIds { get; set; }

        [DataMember()]
        public int SceneId { get; set; }

        [DataMember()]
        public AcwOutputStream Stream { get; set; }
    }

    /// <summary>
    /// Class for setting control level to a palette reference.
    /// </summary>
    [DataContract()]
    public class SetProgrammerControlLevelInformation : SetControlLevelInformation
    {
        /// <summary>
        /// Stores the arguments by reference without checks; programmerFireInformation is the same
        /// list the caller holds, so later changes to it show here.
        /// </summary>
        public SetProgrammerControlLevelInformation(IEnumerable<int> fixtureIds, TimeSpan timeStamp, int controlId,
            ControlValue level, AcwPaletteIdPair paletteIds, int sceneId, AcwProgrammerIdPair programmerId, List<FadeInformation> programmerFireInformation, AcwOutputStream stream)
        {
            FixtureIds = fixtureIds;
            TimeStamp = timeStamp;
            ControlId = controlId;
            Level = level;
            PaletteIds = paletteIds;
            SceneId = sceneId;
            ProgrammerId = programmerId;
            ProgrammerFireInformation = programmerFireInformation;
            Stream = stream;
        }

        /// <summary>
        /// Id of the programmer to set the controls to.
        /// </summary>
        [DataMember()]
        public AcwProgrammerIdPair ProgrammerId { get; set; }

        /// <summary>
        /// Fire information for all programmers
        /// </summary>
        [DataMember()]
        public List<FadeInformation> ProgrammerFireInformation { get; set; }
    }

    /// <summary>
    /// Class for setting control level to reference cue.
    /// </summary>
    [DataContract()]
    public class SetCueControlLevelInformation : SetControlLevelInformation
    {
        /// <summary>
        /// The cue is named by playbackId and cueId together with playbackType. Like the other
        /// constructor, it keeps the fixture sequence as given, so a lazy one is only enumerated
        /// when it is read.
        /// </summary>
        public SetCueControlLevelInformation(IEnumerable<int> fixtureIds, TimeSpan timeStamp, int controlId, ControlValue level, AcwPaletteIdPair paletteIds,
            int sceneId, int playbackId, int cueId, AcwPlaybackType playbackType, AcwOutputStream stream)
        {
            FixtureIds = fixtureIds;
            TimeStamp = timeStamp;
            ControlId = controlId;
            Level = level;
            PaletteIds = paletteIds;
            SceneId = sceneId;
            PlaybackId = playbackId;
            CueId = cueId;
            PlaybackType = playbackType;
            Stream = stream;
        }

        [DataMember()]
        public int PlaybackId { get; set; }

        [DataMember()]
        public int CueId { get; set; }

        [DataMember()]
        public AcwPlaybackType PlaybackType { get; set; }
    }

    #endregion
}
