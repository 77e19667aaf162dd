/*
 * Passes only event data whose key is a subscribed playback id. The dictionary works as a set:
 * every stored value is true and only the presence of a key counts.
 */
using System.Collections.Generic;
using Weltezo.Acw.Events;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Playbacks.Events
{
	[DataContract]
	public class PlaybackEventFilter : IAcwEventFilter, IExtensibleDataObject
	{
		Dictionary<int, bool> subscribedPlaybackIds = new Dictionary<int,bool>();
		[DataMember]
		Dictionary<int, bool> PlaybackIds
		{
			get { return this.subscribedPlaybackIds; }
			set { this.subscribedPlaybackIds = value; }
		}

		public void Subscribe(int playbackId)
		{
			// Subscribing twice keeps one entry, and a single UnSubscribe removes it.
			this.PlaybackIds[playbackId] = true;
		}

		public void Subscribe(IEnumerable<int> playbackIds)
		{
			foreach (var id in playbackIds)
			{
				this.PlaybackIds[id] = true;
			}
		}

		public void UnSubscribe(int playbackIds)
		{
			// Removing an id that is not present does nothing.
			this.PlaybackIds.Remove(playbackIds);
		}

		public void Clear()
		{
			this.PlaybackIds.Clear();
		}

		public bool AllowData(AcwEventData eventData)
		{
			// Key is unboxed as an int, so it must hold a boxed int; a key of any other type makes
			// the cast throw.
			if(this.PlaybackIds.ContainsKey((int)eventData.Key))
				return true;

			return false;
		}

		public ExtensionDataObject ExtensionData { get; set; }
	}
}
