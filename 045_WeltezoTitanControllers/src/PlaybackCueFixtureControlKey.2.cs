using System;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Wraps information about a keypair for a Playback Cue Control
    /// </summary>
    public class PlaybackCueFixtureControlKey : FixtureControlKey
    {
        int cueId;

        /// <summary>
        /// Constructor for a PlaybackCueFixtureControlKey
        /// </summary>
        /// <param name="cueId"></param>
        /// <param name="fixtureId"></param>
        /// <param name="controlId"></param>
        public PlaybackCueFixtureControlKey(int cueId, int fixtureId, int controlId) 
        {
            this.fixtureId = fixtureId;
            this.controlId = controlId;
            this.cueId = cueId;

            // The hash is cached, so every setter that changes part of the key must call
            // GenerateHashCode again.
            GenerateHashCode();
        }

        /// <summary>
        /// Constructor for dealing with Equality and GetHashCode.
        /// It creates another key object identical to the original.
        /// </summary>
        /// <param name="original">The original object</param>
        public PlaybackCueFixtureControlKey(PlaybackCueFixtureControlKey original)
        {
            this.fixtureId = original.FixtureId;
            this.controlId = original.ControlId;
            this.cueId = original.CueId;

            GenerateHashCode();
        }

        public PlaybackCueFixtureControlKey(Acw.Titan.PlaybackCueControlInformation info) : this(info.ActiveCue, info.FixtureId, info.Id) { }

        public int CueId
        {
            get
            {
                return cueId;
            }
            set
            {
                cueId = value;
                GenerateHashCode();
            }
        }

        
        /// <summary>
        /// Sorts by cue id first and then leaves fixture and control ordering to the base key; any
        /// other type throws ArgumentException.
        /// </summary>
        public override int CompareTo(object obj)
        {
            var other = obj as PlaybackCueFixtureControlKey;
            if (other == null)
            {
                throw new ArgumentException("Can't compare non PlaybackCueFixtureControlKey");
            }

            // Sort on the cue first
            int value = cueId.CompareTo(other.CueId);

            // If they are the same, then move to the next level
            if (value != 0)
            {
                return value;
            }

            return base.CompareTo(other);
        }

        public override bool Equals(object obj)
        {
            if (obj is PlaybackCueFixtureControlKey)
            {
                PlaybackCueFixtureControlKey keyPair = (PlaybackCueFixtureControlKey)obj;
                return keyPair.CueId == CueId && keyPair.FixtureId == this.FixtureId && keyPair.ControlId == this.ControlId;
            }
            // Objects that are not cue keys fall back to the base equality, so a cue id is never
            // part of that comparison.
            return base.Equals(obj);
        }

        protected override void GenerateHashCode()
        {
            // Packs the three ids with shifts, for example cue 1, fixture 2, control 3 gives 1 ^
            // 2097152 ^ 12288 = 2109441; shifted bits can overlap, so equal hashes do not mean
            // equal keys.
            hash = cueId ^ (FixtureId << 20) ^ (ControlId << 12);
        }

        public override int GetHashCode()
        {
            return hash;
        }
    }
}
