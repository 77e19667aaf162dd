/*
 * Defines serializable data contracts for how a fixture's controls behave. A FixtureBehaviour
 * names a fixture by FixtureId and holds a list of FixtureControlBehaviour entries. Each entry
 * carries one control's settings: an id, a name, a group mask, invert and freeze flags, a curve
 * name, limits and an offset. Both classes implement IExtensibleDataObject, so members the
 * serializer does not recognise are kept in ExtensionData and written back out when the object is
 * serialized again. Every property simply reads or writes its private field, with no checks.
 */
using System;
using Weltezo.Acw;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Weltezo.Acw.Events;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class FixtureBehaviour : IExtensibleDataObject
    {

        [DataMember]
        public Int32 FixtureId
        {
            get { return fixtureId; }
            set { fixtureId = value; }
        }

        [DataMember]
        public List<FixtureControlBehaviour> ControlsBehaviours
        {
            get { return controlsBehaviours; }
            set { controlsBehaviours = value; }
        }

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }

        private Int32 fixtureId;
        private ExtensionDataObject extensionDataField;
        /// <summary>
        /// Starts as an empty list when the object is built with new. DataContractSerializer does
        /// not run field initializers when it deserializes, so this field is then set only from the
        /// incoming ControlsBehaviours member.
        /// </summary>
        private List<FixtureControlBehaviour> controlsBehaviours = new List<FixtureControlBehaviour>();
    }


    [DataContract]
    public class FixtureControlBehaviour : IExtensibleDataObject
    {
        [DataMember]
        public Int32 Id
        {
            get { return id; }
            set { id = value; }
        }

        [DataMember]
        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        [DataMember]
        public AcwRecordMask Group
        {
            get { return group; }
            set { group = value; }
        }

        [DataMember]
        public Boolean Inverted
        {
            get { return inverted; }
            set { inverted = value; }
        }

        [DataMember]
        public Boolean Frozen
        {
            get { return frozen; }
            set { frozen = value; }
        }

        [DataMember]
        public String Curve
        {
            get { return curve; }
            set { curve = value; }
        }

        /// <summary>
        /// UpperLimit, LowerLimit and Offset are stored exactly as set; nothing here clamps them or
        /// checks that LowerLimit stays below UpperLimit.
        /// </summary>
        [DataMember]
        public Single UpperLimit
        {
            get { return upperLimit; }
            set { upperLimit = value; }
        }

        [DataMember]
        public Single LowerLimit
        {
            get { return lowerLimit; }
            set { lowerLimit = value; }
        }

        [DataMember]
        public Single Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }

        private Int32 id;
        private String name;
        private AcwRecordMask group;
        private Boolean inverted;
        private Boolean frozen;
        private String curve;
        private Single upperLimit;
        private Single lowerLimit;
        private Single offset;
        private ExtensionDataObject extensionDataField;
    }

}
