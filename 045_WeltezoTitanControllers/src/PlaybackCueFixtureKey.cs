/*
 * A value key that pairs a cue id with a fixture id. Keys compare by cue id first and then by
 * fixture id, and two keys are equal when both ids match. The hash is cached and recomputed
 * whenever either id is set through its property.
 */
namespace Weltezo.Titan.Controllers
{
    using System;

    public struct PlaybackCueFixtureKey : IComparable
    {
        private int cueId;
        private int fixtureId;
        private int hashcode;

        /// <summary>
        /// The cue id goes straight into its field, but the fixture id goes through its property.
        /// That setter calls GenerateHashCode, which reads both fields, so the cached hash covers
        /// the pair once construction ends.
        /// </summary>
        public PlaybackCueFixtureKey(int cueId, int fixtureId)
            : this()
        {
            this.cueId = cueId;
            this.hashcode = 0;
            this.fixtureId = 0;
            this.FixtureId = fixtureId;
        }

        public int CueId
        {
            get { return this.cueId; }
            set
            {
                this.cueId = value;
                this.GenerateHashCode();
            }
        }
        public int FixtureId
        {
            get { return this.fixtureId; }
            set 
            { 
                this.fixtureId = value;
                this.GenerateHashCode();
            }
        }

        /// <summary>
        /// Ordering is by cue id, then by fixture id. Any other object type throws
        /// ArgumentException instead of being ordered.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            if (!(obj is PlaybackCueFixtureKey))
            {
                throw new ArgumentException("Can't compare non PlaybackCueFixtureKey");
            }

            PlaybackCueFixtureKey other = (PlaybackCueFixtureKey)obj;
            int result = this.cueId.CompareTo(other.CueId);
            if (result != 0)
            {
                return result;
            }

            return this.fixtureId.CompareTo(other.FixtureId);
        }

        public override bool Equals(object obj)
        {
            if (obj is PlaybackCueFixtureKey)
            {
                PlaybackCueFixtureKey other = (PlaybackCueFixtureKey)obj;
                return other.CueId == this.cueId && other.FixtureId == this.fixtureId;
            }

            return base.Equals(obj);
        }

        private void GenerateHashCode()
        {
            // The fixture id is shifted into the upper 16 bits and XORed with the cue id. For
            // example, cue 3 and fixture 2 give 3 ^ 131072 = 131075. Fixture bits above the
            // sixteenth are shifted out.
            this.hashcode = this.cueId ^ (this.fixtureId << 16);
        }

        public override int GetHashCode()
        {
            return this.hashcode;
        }
    }
}
