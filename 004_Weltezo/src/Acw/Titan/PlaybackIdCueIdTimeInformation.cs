using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// Placeholder for a cues information when collected from run time data.
	/// </summary>
	[DataContract()]
	public class PlaybackIdCueIdTimeInformation
	{
		/// <summary>
		/// The time stamp is stored as given, for the moment the cue fired.
		/// </summary>
		public PlaybackIdCueIdTimeInformation(int playbackId, int cueId, ObvolinTimeStamp timeStamp)
		{
			PlaybackId = playbackId;
			CueId = cueId;
			TimeStamp = timeStamp;
		}

		/// <summary>
		/// Playback ID the cue is located in.
		/// </summary>
		[DataMember()]
		public int PlaybackId { get; set; }

		/// <summary>
		/// The cue Id.
		/// </summary>
		[DataMember()]
		public int CueId { get; set; }

		/// <summary>
		/// Fade and Delay time on the cue when the fire was occurred.
		/// </summary>
		[DataMember()]
		public ObvolinTimeStamp TimeStamp { get; set; }
	}
}
