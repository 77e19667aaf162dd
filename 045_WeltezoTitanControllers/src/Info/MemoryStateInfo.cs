using Weltezo.Titan.Controllers.Info;
using Weltezo.Acw.Titan;
using System.Linq;

namespace Weltezo.Titan.Controllers.Info {
	public class MemoryStateInfo : PlaybackStateInfo {
		#region Properties
		/// <summary>
		/// Quich access to the cue attribute from the first info object in 
		/// <see cref="PlaybackStateInfo.CuesInfo"/>.
		/// </summary>
		public PlaybackCueStateInfo CueInfo {
			get {
				lock (cuesInfoLock) {
					// Takes the first entry in the dictionary's enumeration order, not a given cue
					// number; it is null when there are no cues.
					return (CuesInfo.Count > 0) ? CuesInfo.First().Value : null;
				}
			} // get
		}


		/// <summary>
		/// Quich access to the cue attribute from the first info object in 
		/// <see cref="PlaybackStateInfo.CuesInfo"/>.
		/// </summary>
		public PlaybackCueInformation Cue {
			get {
				return (CueInfo == null) ? null : CueInfo.Cue;
			} // get
		}


		/// <summary>
		/// The fader mode of the memory, which is its cue's mode; None while the cue is unknown.
		/// </summary>
		public AcwCueMode FaderMode {
			get {
				return (Cue == null) ? AcwCueMode.None : Cue.Mode;
			} // get
		}
		#endregion Properties
	}
}
