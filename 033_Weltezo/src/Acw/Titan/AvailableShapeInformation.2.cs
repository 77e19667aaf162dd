using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Summary Information about an available Shape
    /// </summary>
    [DataContract]
    public class AvailableShapeInformation : IExtensibleDataObject
    {
        /// <summary>
        /// Id of shape
        /// </summary>
        [DataMember]
        public string Id
        {
            // The id is a string here, not the int used by ShapeInformation.Id.
            get { return id; }
            set { id = value; }
        }
        private string id;

        /// <summary>
        /// Name of shape
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        private string name;

        /// <summary>
        /// Icon for shape
        /// </summary>
        [DataMember]
        public string Icon
        {
            get { return icon; }
            set { icon = value; }
        }
        private string icon;

        /// <summary>
        /// Attribute group of shape
        /// </summary>
        [DataMember]
        public AcwRecordMask AttributeGroup
        {
            // This is the record mask naming which attributes the shape drives.
            get { return attributeGroup; }
            set { attributeGroup = value; }
        }
        private AcwRecordMask attributeGroup;

        /// <summary>
        /// Extension data for data contract serialization.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            // This keeps unknown members across a data contract round trip.
            get { return extensionDataField; }
            set { extensionDataField = value; }
        }
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    }
}
