/*
 * Serializable description of a shape that can be chosen, with its id, name, icon and attribute
 * group exposed as data-contract members.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class AvailableShapeInformation : IExtensibleDataObject
    {
        private String id;
        private String name;
        private String icon;
        private AcwRecordMask attributeGroup;
        private ExtensionDataObject extensionDataField;

        /// <summary>
        /// The data members sit on the properties, not the backing fields, so serialization reads
        /// and writes through these accessors.
        /// </summary>
        [DataMember]
        public String Id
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
        public String Icon
        {
            get { return icon; }
            set { icon = value; }
        }

        [DataMember]
        public AcwRecordMask AttributeGroup
        {
            get { return attributeGroup; }
            set { attributeGroup = value; }
        }

        /// <summary>
        /// Keeps members the contract does not know, so they survive a deserialize-serialize round
        /// trip.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }
    }
}
