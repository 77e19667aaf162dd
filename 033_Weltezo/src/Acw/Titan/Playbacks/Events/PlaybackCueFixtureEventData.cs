/*
 * Event data naming one fixture in one cue of one playback, keyed by a value object that compares
 * all three ids and caches its hash. The key's setters recompute the hash, so the cached value
 * always matches the current ids. Order travels with the event but is not part of the key.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;


namespace Weltezo.Acw.Titan.Playbacks.Events
{
	[DataContract]
	public class PlaybackCueFixtureEventData : AcwEventData
	{
		

		public PlaybackCueFixtureEventData(int playbackId, int cueId, int fixtureId)
		{
			this.PlaybackId = playbackId;
			this.CueId = cueId;
			this.FixtureId = fixtureId;

			//Don't forget the override!!!
			this.Key = this.BuildKey();
		}

		public override object BuildKey()
		{
			// Builds a fresh key object on each call; equality goes by value through the key's
			// Equals, not by reference.
			return new PlaybackCueFixtureKey(this.PlaybackId, this.CueId, this.FixtureId);
		}
		[DataMember]
		public int PlaybackId { get; set; }
		[DataMember]
		public int CueId { get; set; }
		[DataMember]
		public int FixtureId { get; set; }
		[DataMember]
		public AcwFixtureLocation Order { get;set; }
	}


	//This is so I don't have to overhead every time we access fixture / playback stuff, 
	//we can do it assuming we have generated our keys
	[DataContract]
	class PlaybackCueFixtureKey : IExtensibleDataObject
	{
		[DataMember]
		int playbackId;
		[DataMember]
		int cueId;
		[DataMember]
		int fixtureId;
		[DataMember]
		int hashcode;

		public PlaybackCueFixtureKey(int playbackId, int cueId, int fixtureId)
		{
			this.playbackId = playbackId;
			this.cueId = cueId;
			this.fixtureId = fixtureId;
			// The hash is computed here and again in each setter, so GetHashCode only returns the
			// stored field.
			this.GenerateHashCode();
		}

		public int PlaybackId 
		{ 
			get
			{
				return this.playbackId;
			} 
			set
			{
				this.playbackId = value;
				this.GenerateHashCode();
			}
		}
		public int CueId
		{
			get
			{
				return this.cueId;
			}
			set
			{
				this.cueId = value;
				this.GenerateHashCode();
			}
		}
		public int FixtureId
		{
			get
			{
				return this.fixtureId;
			}
			set
			{
				this.fixtureId = value;
				this.GenerateHashCode();
			}
		}

		public override bool Equals(object obj)
		{
			if (obj is PlaybackCueFixtureKey)
			{
				PlaybackCueFixtureKey key = (PlaybackCueFixtureKey)obj;
				// Compares all three ids; objects of other types fall back to reference equality.
				return key.PlaybackId == this.playbackId && key.CueId == this.cueId && key.FixtureId == this.fixtureId;
			}
			else
				return base.Equals(obj);
		}

		protected void GenerateHashCode()
		{
			//We're using bits here to have a unique value for the keys
			this.hashcode = this.playbackId ^ (this.cueId << 10) ^ (this.fixtureId<<20);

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
