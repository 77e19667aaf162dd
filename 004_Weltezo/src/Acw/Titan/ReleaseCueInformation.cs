using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
	/// <summary>
	/// Information required by a release command.
	/// </summary>
	[DataContract()]
	public class ReleaseCueInformation
	{
		/// <summary>
		/// Fixtures are stored as given, not copied.
		/// </summary>
		public ReleaseCueInformation(int currentCue, int nextCue, IEnumerable<int> fixtures, int playbackId, AcwOutputStream stream, ObvolinTimeStamp timeStamp, float fadeTime, float delayTime, AcwInternalPaletteInformation paletteIds, bool releaseToHome, float playbackLevel, int timelineId)
		{
			CurrentCue = currentCue;
			NextCue = nextCue;
			Fixtures = fixtures;
			PlaybackId = playbackId;
			Stream = stream;
			TimeStamp = timeStamp;
			FadeTime = fadeTime;
			PaletteIds = paletteIds;
			DelayTime = delayTime;
			ReleaseToHome = releaseToHome;
			PlaybackLevel = playbackLevel;
			TimelineId = timelineId;
		}

		/// <summary>
		/// Cue which has been released.
		/// </summary>
		[DataMember()]
		public int CurrentCue { get; set; }

		/// <summary>
		/// Cue which follows next
		/// </summary>
		[DataMember()]
		public int NextCue { get; set; }

		/// <summary>
		/// List of fixtures whose cues to release
		/// </summary>
		[DataMember()]
		public IEnumerable<int> Fixtures { get; set; }

		/// <summary>
		/// Id of the playback.
		/// </summary>
		[DataMember()]
		public int PlaybackId { get; set; }

		[DataMember()]
		public AcwOutputStream Stream { get; set; }

		[DataMember()]
		public ObvolinTimeStamp TimeStamp { get; set; }

		/// <summary>
		/// Fade and delay times are passed on unchanged; nothing here checks their range.
		/// </summary>
		[DataMember()]
		public float FadeTime { get; set; }

		[DataMember()]
		public float DelayTime { get; set; }

		[DataMember()]
		public AcwInternalPaletteInformation PaletteIds { get; set; }

		/// <summary>
		///  Should the values included in the cue move to their home values
		/// </summary>
		[DataMember()]
		public bool ReleaseToHome { get; set; }

		/// <summary>
		/// What should the playback level be set to?
		/// </summary>
		[DataMember()]
		public float PlaybackLevel { get; set; }

		/// <summary>
		/// If a positive value, the timeline ID on which this operation relies (must have matching timeline ID to continue)
		/// </summary>
		[DataMember()]
		public int TimelineId { get; set; }
	}
}
