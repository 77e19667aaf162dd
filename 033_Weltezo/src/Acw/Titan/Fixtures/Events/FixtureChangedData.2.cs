using System;
using Weltezo.Acw;
using System.Runtime.Serialization;
using Weltezo.Acw.Events;


namespace Weltezo.Acw.Titan.Fixtures.Events
{
    /// <summary>
    /// Defines the payload that's supplied to interested parties when
    /// a fixture change occurs
    /// </summary>
    [DataContract]
    public class FixtureChangedData : AcwEventData
    {
        /// <summary>
        /// Parameterless constructor leaves Key unset, ChangeType NoChange and ClientId Empty.
        /// </summary>
        public FixtureChangedData()
        {
        }

        /// <summary>
        /// Uses a FixtureChangedTypeEventKey so events for the same fixture and change type compare
        /// equal as keys.
        /// </summary>
        public FixtureChangedData(AcwFixtureChangeType changeType, Int32 fixtureId, AcwClientId clientId)
        {
            this.Key = new FixtureChangedTypeEventKey(fixtureId, changeType);
            FixtureId = fixtureId;
            ChangeType = changeType;
            ClientId = clientId;
        }

        public FixtureChangedData(AcwFixtureChangeType changeType, Int32 fixtureId, String propertyId, AcwClientId clientId)
        {
            // Property changes are keyed by fixture, change type and property id, so each property
            // of a fixture gets its own key; Tuple gives value equality.
            this.Key = new Tuple<int, AcwFixtureChangeType, string>(fixtureId, changeType, propertyId);
            FixtureId = fixtureId;
            ChangeType = changeType;
            this.PropertyId = propertyId;
            ClientId = clientId;
        }

        /// <summary>
        /// The ID of the fixture that has changed.
        /// </summary>
        [DataMember]
        public Int32 FixtureId
        {
            get { return fixtureId; }
            set { fixtureId = value; }
        }


        /// <summary>
        /// The type of change that has occurred
        /// </summary>
        [DataMember]
        public AcwFixtureChangeType ChangeType
        {
            get { return changeType; }
            set { changeType = value; }
        }


        /// <summary>
        /// The string ID of the property that has changed, if it is a property type change.  
        /// This must be a GUID.
        /// </summary>
        [DataMember]
        public String PropertyId
        {
            get { return propertyId; }
            set { propertyId = value; }
        }

        [DataMember]
        public AcwClientId ClientId
        {
            get { return clientId; }
            set { clientId = value; }
        }

        private Int32 fixtureId;
        private String propertyId;
        /// <summary>
        /// NoChange and Empty are the defaults when a constructor does not set them.
        /// </summary>
        private AcwFixtureChangeType changeType = AcwFixtureChangeType.NoChange;
        private AcwClientId clientId = AcwClientId.Empty;
    }
}
