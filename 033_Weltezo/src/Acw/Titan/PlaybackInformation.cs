using System.Collections.Generic;
using System.Runtime.Serialization;
using Weltezo.Acw.Titan.Entities;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A recorded playback: its kind and the ids of its cues, in order.
    /// </summary>
    [DataContract]
    [KnownType(typeof(PlaybackCueListInformation))]
    [KnownType(typeof(PlaybackChaseInformation))]
    [KnownType(typeof(PlaybackMultipleCuesInformation))]
    public class PlaybackInformation : AcwTitanEntityInformation
    {
        [DataMember]
        public AcwPlaybackType Type { get; set; }

        [DataMember]
        public List<int> Cues { get; set; } = new List<int>();

        /// <summary>The playback's name: its legend.</summary>
        public string Name { get => Legend; set => Legend = value; }

        [DataMember]
        public bool Loaded { get; set; }

        [DataMember]
        public bool Blind { get; set; }

        [DataMember]
        public bool ABLoaded { get; set; }

        [DataMember]
        public int Priority { get; set; }

        [DataMember]
        public bool StartupPlayback { get; set; }

        [DataMember]
        public float Bpm { get; set; }

        /// <summary>A speed set for now, not stored with the playback.</summary>
        [DataMember]
        public float TemporyBpm { get; set; }

        [DataMember]
        public AcwTimeSpan FlashInTime { get; set; }

        [DataMember]
        public AcwTimeSpan FlashOutTime { get; set; }

        [DataMember]
        public bool XFadeHTP { get; set; }

        [DataMember]
        public AcwShapeLTPType ShapeLTP { get; set; }

        [DataMember]
        public AcwMaster SpeedSource { get; set; }

        [DataMember]
        public AcwMaster SizeSource { get; set; }

        [DataMember]
        public AcwRecordMask ReleaseMask { get; set; }

        [DataMember]
        public bool ReleaseModeLocal { get; set; }

        [DataMember]
        public AcwTimeSpan ReleaseTime { get; set; }

        [DataMember]
        public float PlaybackEffectSpeedMultiplier { get; set; }

        [DataMember]
        public AcwShapeSizePlaybackOption ShapeSizeWithLevel { get; set; }

        [DataMember]
        public bool ShapeSpeedWithLevel { get; set; }

        [DataMember]
        public int TimecodeId { get; set; }

        [DataMember]
        public bool Linked { get; set; }

        [DataMember]
        public bool ForwardTracking { get; set; }

        /// <summary>The ids of the playbacks fired with this one.</summary>
        [DataMember]
        public List<int> LinkedPlaybacks { get; set; } = new List<int>();

        /// <summary>The ids of the exclusive playback groups this playback belongs to.</summary>
        [DataMember]
        public List<int> ExclusivePlaybackGroups { get; set; } = new List<int>();

        [DataMember]
        public AcwOutputStream Stream { get; set; }

        [DataMember]
        public AcwFrameRate TimecodeFrameRate { get; set; }
    }

    /// <summary>
    /// A playback that steps through several cues: a cue list or a chase.
    /// </summary>
    [DataContract]
    public class PlaybackMultipleCuesInformation : PlaybackInformation
    {
        [DataMember]
        public bool ReleaseBetweenCues { get; set; }

        [DataMember]
        public bool StopOnFinalStep { get; set; }

        [DataMember]
        public bool CueLinksDisabled { get; set; }
    }

    /// <summary>
    /// A recorded cue list.
    /// </summary>
    [DataContract]
    public class PlaybackCueListInformation : PlaybackMultipleCuesInformation
    {
        [DataMember]
        public AcwPlaybackEffectTracking EffectTracking { get; set; }

        [DataMember]
        public AcwMoveInDarkMode MoveInDark { get; set; }

        [DataMember]
        public AcwCueListFaderControl LevelControl { get; set; }

        [DataMember]
        public bool GoOnFire { get; set; }

        /// <summary>Whether the cue list follows timecode.</summary>
        [DataMember]
        public bool Timecode { get; set; }
    }

    /// <summary>
    /// A recorded chase.
    /// </summary>
    [DataContract]
    public class PlaybackChaseInformation : PlaybackMultipleCuesInformation
    {
        [DataMember]
        public float XFade { get; set; }

        [DataMember]
        public AcwChasePlayOrder PlayOrder { get; set; }

        /// <summary>The speed in use once the speed master is applied.</summary>
        [DataMember]
        public float MasteredBpm { get; set; }

        [DataMember]
        public float FixtureOverlap { get; set; }

        [DataMember]
        public AcwBeatCount BeatsPerCycle { get; set; }

        [DataMember]
        public AcwChaseGlobalLink GlobalLink { get; set; }

        [DataMember]
        public float SpeedMultiplier { get; set; }

        [DataMember]
        public LinkValue LinkOffset { get; set; } = new LinkValue();
    }
}
