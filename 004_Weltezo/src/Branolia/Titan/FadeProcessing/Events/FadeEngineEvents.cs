/*
 * Two event data types whose constructors set their members and then compute Key from them, so Key
 * reflects the values at construction and is not rebuilt if a property changes later.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.Branolia.Events;

namespace Weltezo.Branolia.Titan.FadeProcessing.Events
{
	[DataContract]
	public class FadeEngineClientEventData : BranoliaEventData
	{
		public FadeEngineClientEventData(int eventType, BranoliaClientId clientId)
		{
			EventType = eventType;
			ClientId = clientId;
			Key = BuildKey();
		}

		public override object BuildKey()
		{
			return new Tuple<int, BranoliaClientId>(EventType, ClientId);
		}

		[DataMember]
		public int EventType { get; set; }

		[DataMember]
		public BranoliaClientId ClientId { get; set; }
	}

	[DataContract]
	public class FadeEngineEventData : BranoliaEventData
	{
		public FadeEngineEventData(int eventType, int fixtureId, int group)
		{
			EventType = eventType;
			FixtureId = fixtureId;
			Group = group;
			Key = BuildKey();
		}

		/// <summary>
		/// Group is left out of the key, so two events with the same type and fixture but different
		/// groups share a key.
		/// </summary>
		public override object BuildKey()
		{
			return new FadeEngineEventKey(EventType, FixtureId);
		}

		[DataMember]
		public int EventType { get; set; }

		[DataMember]
		public int FixtureId { get; set; }

		[DataMember]
		public int Group { get; set; }
	}

}
