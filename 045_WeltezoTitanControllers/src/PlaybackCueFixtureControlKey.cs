/*
 * Identifies one fixture control within one playback cue, adding a cue id to the fixture and
 * control ids, so equality, ordering and hashing all take the cue into account; every constructor
 * and the CueId setter recompute the cached hash.
 */
namespace Weltezo.Titan.Controllers
{
	public class PlaybackCueFixtureControlKey : FixtureControlKey
	{
		private int cueId;

		public PlaybackCueFixtureControlKey(int cueId, int fixtureId, int controlId)
		{
			this.fixtureId = fixtureId;
			this.controlId = controlId;
			this.cueId = cueId;
			GenerateHashCode();
		}

		public PlaybackCueFixtureControlKey(PlaybackCueFixtureControlKey original)
		{
			fixtureId = original.FixtureId;
			controlId = original.ControlId;
			cueId = original.CueId;
			GenerateHashCode();
		}

		/// <summary>
		/// Reads the active cue and control id through the base information type, then chains to
		/// the id constructor.
		/// </summary>
		public PlaybackCueFixtureControlKey(Weltezo.Acw.Titan.PlaybackCueControlInformation info) : this(((Weltezo.Acw.Titan.FixtureControlInformation)info).ActiveCue, info.FixtureId, ((Weltezo.Acw.Titan.FixtureControlInformation)info).Id)
		{
		}

		public int CueId
		{
			get
			{
				return cueId;
			}
			set
			{
				cueId = value;
				// The hash is cached in the hash field, so it must be regenerated on every change; a key
				// changed while stored in a hash table will no longer be found.
				GenerateHashCode();
			}
		}

		/// <summary>
		/// Orders by cue first, so all keys of one cue sort together, then falls back to the base
		/// comparison.
		/// </summary>
		public override int CompareTo(object obj)
		{
			if (!(obj is PlaybackCueFixtureControlKey playbackCueFixtureControlKey))
			{
				throw new System.ArgumentException("Can't compare non PlaybackCueFixtureControlKey");
			}
			int result = cueId.CompareTo(playbackCueFixtureControlKey.CueId);
			if (result != 0)
			{
				return result;
			}
			return base.CompareTo(playbackCueFixtureControlKey);
		}

		public override bool Equals(object obj)
		{
			if (obj is PlaybackCueFixtureControlKey playbackCueFixtureControlKey)
			{
				return playbackCueFixtureControlKey.CueId == cueId && playbackCueFixtureControlKey.FixtureId == FixtureId && playbackCueFixtureControlKey.ControlId == ControlId;
			}
			return base.Equals(obj);
		}

		protected override void GenerateHashCode()
		{
			// Uses the same three ids as Equals, so equal keys hash alike; e.g. cue 1, fixture 1,
			// control 1 gives 1 ^ 1048576 ^ 4096 = 1052673.
			hash = (cueId ^ (FixtureId << 20) ^ (ControlId << 12));
		}

		public override int GetHashCode()
		{
			return hash;
		}
	}
}
