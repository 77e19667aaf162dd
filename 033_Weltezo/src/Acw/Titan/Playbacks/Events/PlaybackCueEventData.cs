/*
 * Identifies a cue of a playback, together with a client id.
 */
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Playbacks.Events
{
	[DataContract]
	public class PlaybackCueEventData : AcwEventData
	{
		public PlaybackCueEventData(AcwClientId clientId, int playbackId, int cueId)
		{
			this.ClientId = clientId;
			this.PlaybackId = playbackId;
			this.CueId = cueId;

			//Don't forget the override!!!
			this.Key = this.BuildKey();
		}

		public override object BuildKey()
		{
			// Only CueId forms the key, so cue 7 on playback 1 and cue 7 on playback 2 share a
			// key.
			return this.CueId;
		}

        [DataMember]
        public int PlaybackId { get; protected set; }
		[DataMember]
		public int CueId { get; protected set; }
        [DataMember]
        public AcwClientId ClientId { get; protected set; }
	}
}
