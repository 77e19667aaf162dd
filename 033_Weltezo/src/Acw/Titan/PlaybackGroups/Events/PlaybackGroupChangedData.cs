/*
 * Describes a change to a playback group, keyed by group, change type and changed property. A
 * separate hashable key type covers group id and change type alone. The key type compares by value
 * and precomputes its hash in the constructor.
 */
using System;
using System.Runtime.Serialization;

using Weltezo.Acw.Events;


namespace Weltezo.Acw.Titan.PlaybackGroups.Events
{
	[DataContract]
	public class PlaybackGroupChangedData : AcwEventData
	{
		[DataMember]
		public string PropertyId { get; set; } = string.Empty;
		[DataMember]
		public AcwClientId ClientId { get; set; } = AcwClientId.Empty;

		/// <summary>
		/// Leaves Key unset; only the other constructors call BuildKey.
		/// </summary>
		public PlaybackGroupChangedData()
		{

		}

		public PlaybackGroupChangedData(AcwPlaybackGroupChangeType changeType, int playbackGroupId, AcwClientId clientId)
		{
			this.ChangeType = changeType;
			this.PlaybackGroupId = playbackGroupId;
			this.ClientId = clientId;
			//Don't forget the override!!!
			this.Key = this.BuildKey();
		}

		public PlaybackGroupChangedData(AcwPlaybackGroupChangeType changeType, int playbackGroupId, string propertyId, AcwClientId clientId)
		{
			this.ChangeType = changeType;
			this.PlaybackGroupId = playbackGroupId;
			this.PropertyId = propertyId;
			this.ClientId = clientId;
			this.Key = this.BuildKey();
		}

		public override object BuildKey()
		{
			// Tuple equality is by value, so two changes to group 4 with the same type and
			// property share one key, while a different PropertyId gives a distinct key. ClientId
			// is not part of the key.
			return new Tuple<int, AcwPlaybackGroupChangeType, string>(this.PlaybackGroupId, this.ChangeType, this.PropertyId);
		}
		[DataMember]
		public AcwPlaybackGroupChangeType ChangeType { get; set; }
		[DataMember]
		public int PlaybackGroupId { get; set; }

	}

	[DataContract]
	public sealed class PlaybackGroupChangedTypeEventKey : IExtensibleDataObject
	{
		[DataMember]
		readonly int hashcode;
		[DataMember]
		readonly int playbackGroupId;
		[DataMember]
		readonly AcwPlaybackGroupChangeType changeType;

		public PlaybackGroupChangedTypeEventKey(int playbackGroupId, AcwPlaybackGroupChangeType changeType)
		{
			this.playbackGroupId = playbackGroupId;
			this.changeType = changeType;
			// Shifts the change type up 16 bits and XORs in the group id; with group 5 and a
			// change type whose value is 2, the hash is 5 ^ 131072 = 131077. Group ids of 65536 or
			// more overlap the type bits, so distinct keys can share a hash; Equals decides.
			this.hashcode = playbackGroupId ^ ((int)changeType << 16);
		}

		public int PlaybackGroupId { get { return this.playbackGroupId; } }
		public AcwPlaybackGroupChangeType ChangeType { get { return this.changeType; } }

		public override bool Equals(object obj)
		{
			if (obj is PlaybackGroupChangedTypeEventKey)
			{
				var key = (PlaybackGroupChangedTypeEventKey)obj;
				// Equal only when both group id and change type match; other objects fall back to
				// reference equality.
				return key.PlaybackGroupId == this.playbackGroupId && key.ChangeType == this.changeType;
			}
			else
				return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return this.hashcode;
		}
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
