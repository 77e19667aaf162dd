/*
 * Event data for one playback, keyed by the client id and the playback id together.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Playbacks.Events
{
	[DataContract]
	public class PlaybackEventData : AcwEventData
	{
		public PlaybackEventData(AcwClientId clientId, int playbackId, AcwPlaybackType playbackType)
		{
			this.ClientId = clientId;
			this.PlaybackId = playbackId;
			this.PlaybackType = playbackType;
			 
			//Don't forget the override!!!
			this.Key = this.BuildKey();
		}

		public override object BuildKey()
		{
			//Split the key into client id and playback id
			return new Tuple<AcwClientId,int>(this.ClientId, this.PlaybackId);
		}

        [DataMember]
        public AcwClientId ClientId { get; set; }
        [DataMember]
        public int PlaybackId { get; set; }
        [DataMember]
        public AcwPlaybackType PlaybackType { get; set; }
    }
}
