/*
 * Wraps a sequence of cue information records and exposes the playback, cue and palette ids of its
 * first record, each reading 0 when the sequence is empty.
 */
using System.Collections.Generic;
using System.Linq;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Playbacks
{
	public class AvailableUpdateInformation
	{
		public AvailableUpdateInformation(IEnumerable<FixtureControlPlaybackCueInformation> info)
		{
			this.Info = info;
		}

		public IEnumerable<FixtureControlPlaybackCueInformation> Info { get; set; }
		public bool Default { get; set; }
		public bool IsPalette { get; set; }

		public int PlaybackId
		{ 
			get 
			{
				// A null Info makes FirstOrDefault throw; only an empty sequence falls back to 0.
				var f = this.Info.FirstOrDefault();
				if (f == null) return 0;
				return f.PlaybackId;
			}
		}

		public int CueId 
		{ 
			get 
			{
				var f = this.Info.FirstOrDefault();
				if (f == null) return 0;
				return f.CueId;
			}
		}

		public int PaletteId
		{
			get
			{
				var f = Info.FirstOrDefault();
				if (f == null) return 0;
                return f.PaletteId;
			}
		}
	}
}
