/*
 * Serializable description of a DMX module: id, name, node type, an identifier string and a list
 * of typed properties, with unknown contract members kept for round-trips.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class DmxModuleInformation : IExtensibleDataObject
    {
        /// <summary>
        /// Starts at -1, so an instance whose id was never set or deserialized reads as -1.
        /// </summary>
        private int id = -1;

        private string name = string.Empty;

        /// <summary>
        /// Starts as an empty list so callers can add without a null check; the setter accepts any
        /// list, including null.
        /// </summary>
        private List<TitanProperty<DmxModuleProperties>> properties = new List<TitanProperty<DmxModuleProperties>>();

        private DmxNodeTypes type;

        [DataMember]
        public int Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        [DataMember]
        public string DfeNodeId { get; set; }

        [DataMember]
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        [DataMember]
        public DmxNodeTypes Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        [DataMember]
        public List<TitanProperty<DmxModuleProperties>> Properties
        {
            get { return this.properties; }
            set { this.properties = value; }
        }

        #region IExtensibleDataObject Members
        private ExtensionDataObject extensionDataField;

        public ExtensionDataObject ExtensionData
        {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }
        #endregion
    }
}
