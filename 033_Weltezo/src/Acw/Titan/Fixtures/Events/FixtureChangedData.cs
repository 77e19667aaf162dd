/*
 * Event data describing a change to one fixture: which fixture, what kind of change, optionally
 * which property, and which client made it. Both constructors assign the fields before building
 * the key, because the key is computed from them.
 */
using System;

using System.Runtime.Serialization;
using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan.Fixtures.Events
{
    [DataContract]
    public class FixtureChangedData : AcwEventData
    {
        private int fixtureId;
        private string propertyId;
        private AcwFixtureChangeType changeType = AcwFixtureChangeType.NoChange;
        private AcwClientId clientId = AcwClientId.Empty;
       
        public FixtureChangedData() { }

        public FixtureChangedData(AcwFixtureChangeType changeType,int fixtureId, AcwClientId clientId)
        {
            this.FixtureId = fixtureId;
            this.ChangeType = changeType;
            this.ClientId = clientId;
            // The two-argument form leaves PropertyId null, so the key tuple holds null in its
            // third slot.
            Key = BuildKey();
        }

        public FixtureChangedData(AcwFixtureChangeType changeType, int fixtureId, string propertyId, AcwClientId clientId)
        {
            this.FixtureId = fixtureId;
            this.ChangeType = changeType;
            this.PropertyId = propertyId;
            this.ClientId = clientId;
            Key = BuildKey();
        }

        
        /// <summary>
        /// ClientId is left out of the key, so the same change type on the same fixture and
        /// property gives equal keys whichever client made it.
        /// </summary>
        public override object BuildKey()
        {
            return new Tuple<int, AcwFixtureChangeType, string>(this.FixtureId,this.ChangeType,this.PropertyId);
        }

        /// <summary>
        /// These setters do not rebuild Key, so it keeps the values it had when the constructor
        /// ran.
        /// </summary>
        [DataMember]
        public int FixtureId { get { return fixtureId; } set { fixtureId = value; } }

        [DataMember]
        public AcwFixtureChangeType ChangeType { get { return changeType; } set { changeType = value; } }

        [DataMember]
        public string PropertyId { get { return propertyId; } set { propertyId = value; } }

        [DataMember]
        public AcwClientId ClientId { get { return clientId; } set { clientId = value; } }

    }
}
