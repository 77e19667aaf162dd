using System;
using LXProtocols.TCNet;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Info
{
	/// <summary>
	/// One Pioneer DJ player as the PioneerDJController keeps it: the loaded track, its waveforms and
	/// beats, the deck state and the play head.
	/// </summary>
	public class PioneerDJPlayerStateInfo : StateInfo
	{
		public string Artist { get; set; }

		public string TrackTitle { get; set; }

		public double BPM { get; set; }

		public TimeSpan TotalTime { get; set; }

		public TimeSpan CurrentTime { get; set; }

		public byte[] SmallWaveform { get; set; }

		public byte[] BigWaveform { get; set; }

		public bool SyncMaster { get; set; }

		public DeckState DeckState { get; set; }

		public AcwBeatData[] BeatData { get; set; }

		public bool HasMasterBinding { get; set; }
	}
}
