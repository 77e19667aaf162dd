/*
 * Filter holding a serializable set of subscribed fixture ids; it admits an event only when the
 * event's key names one of those ids. Subscribe, UnSubscribe and Clear edit the set, and AllowData
 * reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
    [DataContract]
    public class FixtureEventFilter : IAcwEventFilter, IExtensibleDataObject
    {
        [DataMember]
        private HashSet<int> subscribedFixtureIds = new HashSet<int>();
        
        private HashSet<int> FixtureIds { get { return subscribedFixtureIds; } }

        public IEnumerable<Int32> SubscribedFixtureIds
        {
            get { return subscribedFixtureIds; }
        }

        public void Subscribe(int fixtureId)
        {
            FixtureIds.Add(fixtureId);
        }

        public void Subscribe(IEnumerable<int> fixtureIds)
        {
            foreach (var fixtureId in fixtureIds)
            {
                FixtureIds.Add(fixtureId);
            }
        }

        public void UnSubscribe(int fixtureId)
        {
            FixtureIds.Remove(fixtureId);
        }

        public void Clear()
        {
            FixtureIds.Clear();
        }

        public bool AllowData(AcwEventData eventData)
        {
            // Plain int keys, such as those from editor-state data, are looked up directly in the
            // set.
            if ( eventData.Key is Int32 ) {
                if ( FixtureIds.Contains( (int)eventData.Key ) ) {
                    return true;
                }
                return false;
            }
            // Control-level keys are matched on their fixture id only; for example, a key for
            // fixture 4 and control 9 passes when 4 is subscribed.
            if ( eventData.Key is FixtureControlEventKey ) {
                var fixtureId = ( (FixtureControlEventKey)eventData.Key ).FixtureId;
                if ( FixtureIds.Contains( fixtureId ) ) {
                    return true;
                }
            }
            // Any other key type, such as the tuple keys, is rejected.
            return false;
        }
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
