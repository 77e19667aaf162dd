using System.Collections.Generic;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Playbacks.Events
{
	[DataContract]
	public class PlaybackCueMoveInDarkEventFilter : IAcwEventFilter, IExtensibleDataObject
	{
		Dictionary<int, int> playbacks = new Dictionary<int,int>();

		/// <summary>
		/// We need to pass the playbacks we're interested in
		/// </summary>
		[DataMember]
		Dictionary<int, int> PlaybackIds
		{
			get { return this.playbacks;}
			set { this.playbacks = value;}
		}

		#region IAcwEventFilter Members

		public bool AllowData(AcwEventData eventData)
		{
			LivePlayBackCueInformation liveCueInfo = eventData as LivePlayBackCueInformation;
			// Only LivePlayBackCueInformation can pass; other data returns false before the lock.
			if (liveCueInfo == null)
				return false;

			// All access to the counts locks the dictionary instance itself.
			lock (this.playbacks)
			{
				return this.PlaybackIds.ContainsKey(liveCueInfo.PlaybackId);
			}
		}

		//We don't really care about different types of playbacks

		public void Subscribe(int playbackId)
		{
			// Subscriptions are reference counted. Subscribing to 4 twice and unsubscribing once
			// still lets playback 4 through.
			int count = 0;

			lock (this.playbacks)
			{
				//we don't have to change the key since this is unique per playback
				if (this.PlaybackIds.TryGetValue(playbackId, out count))
				{
					this.PlaybackIds[playbackId] = ++count;
				}
				else
				{
					this.PlaybackIds[playbackId] = 1;

				}
			}
		}

		/// <summary>
		/// Remove the playback, unsubscribe
		/// </summary>
		/// <param name="playbackId"></param>
		public void Unsubscribe(int playbackId)
		{
			int count = 0;

			lock (this.playbacks)
			{
				//we don't have to change the key since this is unique per playback
				if (this.PlaybackIds.TryGetValue(playbackId, out count))
				{
					// Ids never subscribed are ignored. The entry is removed when its count
					// reaches zero.
					if (--count == 0)
					{
						this.PlaybackIds.Remove(playbackId);
					}
					else
					{
						this.PlaybackIds[playbackId] = count;
					}
				}
			}
		}

		/// <summary>
		/// Drops every playback, whatever its count.
		/// </summary>
		public void UnsubcribeAll()
		{
			lock (this.playbacks)
			{
				this.PlaybackIds.Clear();
			}
		}

		#endregion
		ExtensionDataObject extensionData;

		public ExtensionDataObject ExtensionData
		{
			get
			{
				return this.extensionData;
			}
			set
			{
				this.extensionData = value;
			}
		}

	}
}
