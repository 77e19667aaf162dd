/*
 * Carries a recorded cue's data across the service boundary: its number, name and notes; delay and
 * fade times in and out; move-in-dark and autoload times; link, tracking and speed settings; and
 * the autoloads, macro links, effects and shapes attached to it. The autoload, macro-link, effect
 * and shape collections start empty, so callers can add to them without null checks.
 * FixturesInThisCue and the timing properties start null. Helper methods give a display name, tell
 * whether any main timing holds its own value, and filter shape ids by type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Weltezo.Acw.Titan.Entities;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// A recorded cue: its number, mode and notes, the fixtures it holds, its timecode time and
    /// curve.
    /// </summary>
    [DataContract]
    public class PlaybackCueInformation : AcwTitanEntityInformation
    {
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

        /// <summary>
        /// TimecodeDisabled is a separate flag, so a cue keeps its TimecodeTime while timecode is
        /// disabled.
        /// </summary>
        [DataMember]
        public TimeSpan TimecodeTime { get; set; }

        [DataMember]
        public bool TimecodeDisabled { get; set; }

        [DataMember]
        public int Curve { get; set; }

        [DataMember]
        public int PlaybackId { get; set; }

        [DataMember]
        public AcwPlaybackType CueType { get; set; }

        [DataMember]
        public AcwRecordMask AttributeGroups { get; set; }

        [DataMember]
        public PlaybackCueTimePropertyInformation Delay { get; set; }

        [DataMember]
        public PlaybackCueTimePropertyInformation Fade { get; set; }

        [DataMember]
        public PlaybackCueTimePropertyInformation DelayOut { get; set; }

        [DataMember]
        public PlaybackCueTimePropertyInformation FadeOut { get; set; }

        [DataMember]
        public PlaybackCueFloatPropertyInformation FixtureOverlap { get; set; }

        [DataMember]
        public AcwLinkType Link { get; set; }

        [DataMember]
        public LinkValue LinkOffset { get; set; }

        [DataMember]
        public AcwMoveInDarkMode MoveInDark { get; set; }

        [DataMember]
        public float MoveInDarkTrigger { get; set; }

        [DataMember]
        public bool MoveInDarkInhibit { get; set; }

        [DataMember]
        public PlaybackCueTimePropertyInformation MoveInDarkDelay { get; set; }

        [DataMember]
        public PlaybackCueTimePropertyInformation MoveInDarkFade { get; set; }

        [DataMember]
        public PlaybackCueTimePropertyInformation AutoloadDelay { get; set; }

        [DataMember]
        public PlaybackCueTimePropertyInformation AutoloadFade { get; set; }

        [DataMember]
        public PlaybackCueTimePropertyInformation AutoloadFadeOut { get; set; }

        [DataMember]
        public double SpeedMultiplier { get; set; }

        [DataMember]
        public AcwTrackingType Tracking { get; set; }

        [DataMember]
        public bool Disabled { get; set; }

        /// <summary>Autoloads fired by this cue, keyed by the target playback id.</summary>
        [DataMember]
        public Dictionary<int, AutoloadInformation> Autoloads { get; set; } = new Dictionary<int, AutoloadInformation>();

        [DataMember]
        public List<string> MacroLinks { get; set; } = new List<string>();

        [DataMember]
        public List<int> CueEffects { get; set; } = new List<int>();

        [DataMember]
        public List<CueShapeInformation> CueShapes { get; set; } = new List<CueShapeInformation>();

        /// <summary>
        /// Falls back to an empty string when Name is null, so callers can display the result
        /// directly.
        /// </summary>
        public string GetDescription()
        {
            return Name ?? string.Empty;
        }

        /// <summary>True when the cue carries a time of its own (a value, not a marker).</summary>
        public bool HasCueTimes()
        {
            // Only Delay, Fade, DelayOut and FadeOut are checked, and null entries are skipped;
            // the move-in-dark and autoload times play no part. For example, Fade set to a value
            // with the other three null gives true, while all four null gives false.
            return new[] { Delay, Fade, DelayOut, FadeOut }.Any(t => t != null && t.Value.TimeType == AcwTimeUsage.Value);
        }

        /// <summary>
        /// The filter runs lazily over CueShapes, so the result reflects the list at enumeration
        /// time, not at the call.
        /// </summary>
        public IEnumerable<int> GetShapeIds(AcwShapeType shapeType)
        {
            return CueShapes.Where(s => s.ShapeType == shapeType).Select(s => s.ShapeId);
        }

        /// <summary>
        /// This is the complement of GetShapeIds: it yields the id of every shape whose type
        /// differs from the one given.
        /// </summary>
        public IEnumerable<int> GetShapeIdsExcept(AcwShapeType shapeType)
        {
            return CueShapes.Where(s => s.ShapeType != shapeType).Select(s => s.ShapeId);
        }
    }
}
