/*
 * Combines a cue ID and a fixture ID into a value-type key. Keys sort by cue ID and then by
 * fixture ID, and they are equal when both IDs match. The hash code is cached in a field and
 * recomputed only by the property setters, so changes must go through CueId or FixtureId.
 */
namespace Weltezo.Titan.Controllers
{
	public struct PlaybackCueFixtureKey : System.IComparable
    {
        private int cueId;
        private int fixtureId;
        private int hashcode;

        public PlaybackCueFixtureKey(int cueId, int fixtureId) 
        {
            this.cueId = cueId;
            hashcode = 0;
            // Every field must be assigned before the constructor can call a property setter. The
            // FixtureId setter then fills in the cached hash.
            this.fixtureId = 0;
            FixtureId = fixtureId;
        }

        public int CueId
        {
            get { return cueId; }
            set { cueId = value; GenerateHashCode(); }
        }

        public int FixtureId
        {
            get { return fixtureId; }
            set { fixtureId = value; GenerateHashCode(); }
        }

        int System.IComparable.CompareTo(object obj)
        {
            if (!(obj is PlaybackCueFixtureKey))
            {
                throw new System.ArgumentException("Can't compare non PlaybackCueFixtureKey");
            }
            PlaybackCueFixtureKey otherKey = (PlaybackCueFixtureKey) obj;
            // The cue ID decides first, so the key (1, 9) sorts before (2, 0).
            int c = this.cueId.CompareTo(otherKey.CueId);
            if (c != 0) { return c; }
            return this.fixtureId.CompareTo(otherKey.FixtureId);
        }

        public override bool Equals(object obj)
        {
            if (obj is PlaybackCueFixtureKey)
            {
                PlaybackCueFixtureKey otherKey = (PlaybackCueFixtureKey)obj;
                return (otherKey.CueId == this.cueId) && (otherKey.FixtureId == this.fixtureId);
            }
            else
            {
                return base.Equals(obj);
            }
        }

        private void GenerateHashCode()
        {
            // For example, cue 3 and fixture 2 give 3 ^ (2 << 16) = 131075.
            hashcode = this.cueId ^ (this.fixtureId << 16);
        }

        public override int GetHashCode()
        {
            return hashcode;
        }
    }
}
