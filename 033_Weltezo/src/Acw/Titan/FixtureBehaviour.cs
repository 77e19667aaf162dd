/*
 * Holds the list of per-control behaviour settings for the fixture with the given FixtureId, as a
 * data contract that keeps unknown members in ExtensionData.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class FixtureBehaviour : IExtensibleDataObject
    {
        #region Fields

        private int fixtureId;

        private ExtensionDataObject extensionDataField;
        #endregion

        #region Properties        
        [DataMember]
        public int FixtureId
        {
            get { return fixtureId; }
            set { fixtureId = value; }
        }

        [DataMember]
        public List<FixtureControlBehaviour> ControlsBehaviours
        {
            get { return this.controlsBehaviours; }
            set { this.controlsBehaviours = value; }
        }

        /// <summary>
        /// Non-null for objects built in code; after deserialization it holds whatever the data
        /// carried, because field initializers are not run then.
        /// </summary>
        private List<FixtureControlBehaviour> controlsBehaviours = new List<FixtureControlBehaviour>();

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }        
        #endregion
    }
}
