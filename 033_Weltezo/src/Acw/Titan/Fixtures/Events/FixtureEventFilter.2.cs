using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;
using Weltezo.Acw.Events.Filters;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
	/// <summary>
	/// The event filter for fixture events.
	/// </summary>
	[DataContract]
	public class FixtureEventFilter : IAcwEventFilter, IExtensibleDataObject
	{
        /// <summary>
        /// The set itself is serialized, so a client's subscriptions travel with the filter;
        /// duplicates are ignored by the set.
        /// </summary>
        [DataMember]
        private HashSet<int> subscribedFixtureIds = new HashSet<int>();

		/// <summary>
		/// Gets the fixture ids for the filter.
		/// </summary>
		private HashSet<int> FixtureIds
		{
			get
			{
				return this.subscribedFixtureIds;
			}
		}

		/// <summary>
		/// Gets the fixture ids for the filter.
		/// </summary>
		public IEnumerable<int> SubscribedFixtureIds
		{
			get
			{
				return this.subscribedFixtureIds;
			}
		}

		/// <summary>
		/// Subscribe to an fixture.
		/// </summary>
		/// <param name="fixtureId"></param>
		public void Subscribe(int fixtureId)
		{
			this.FixtureIds.Add(fixtureId);
		}

		/// <summary>
		/// Subscribe to a collection of fixture.
		/// </summary>
		/// <param name="fixtureIds"></param>
		public void Subscribe(IEnumerable<int> fixtureIds)
		{
			foreach (var id in fixtureIds)
			{
				// Adds one at a time, so ids already added stay in if enumeration throws part way;
				// a null sequence throws.
				this.FixtureIds.Add(id);
			}
		}

		/// <summary>
		/// Unsubscribe from a fixture.
		/// </summary>
		/// <param name="fixtureId"></param>
		public void UnSubscribe(int fixtureId)
		{
			// Removing an id that was never subscribed does nothing.
			this.FixtureIds.Remove(fixtureId);
		}

		/// <summary>
		/// Clear out the filter.
		/// </summary>
		public void Clear()
		{
			this.FixtureIds.Clear();
		}

		/// <summary>
		/// See if this filter allows the data.
		/// </summary>
		/// <param name="eventData"></param>
		/// <returns></returns>
		public bool AllowData(AcwEventData eventData)
		{
            // If the key is an integer, assume it is a fixture id.
            if (eventData.Key is int)
            {
                // Events keyed by a plain int pass when that fixture is subscribed, such as
                // FixtureEditorStateData.
                if (this.FixtureIds.Contains((int)eventData.Key))
                {
                    return true;
                }
            }

			// If the key is the correct type, check for a fixture id.
			if (eventData.Key is FixtureControlEventKey)
			{
				// Events keyed per control pass when the control's fixture is subscribed, whatever
				// the control id.
				var key = (FixtureControlEventKey)eventData.Key;

				// See if the fixture is in our filter list.
				if (this.FixtureIds.Contains(key.FixtureId))
				{
					return true;
				}
			}
			
			// Any other key type, and an empty filter, lets nothing through.
			return false;
		}

		/// <summary>
		///     DataMember for serialization 
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }
    } // public class FixtureEventFilter : IAcwEventFilter
} // namespace Weltezo.Acw.Titan.Fixtures.Events
