/*
 * Serializable description of a DMX node identified by a Guid, with its type, DMX line, name and
 * typed properties. Key turns the node into an AcwDmxNodeKey by pairing the numeric value of Type
 * with the Guid. IsConnected reads the stored line, and GetPropertyById searches the stored
 * property list.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class DmxNodeInformation : IExtensibleDataObject
    {
        private Guid id = Guid.Empty;

        private string name = string.Empty;

        private DmxNodeTypes type;

        /// <summary>
        /// -1 marks a node that isn't on any DMX line; IsConnected tests for it.
        /// </summary>
        private int dmxLine = -1;

        private List<TitanProperty<DmxNodeProperties>> properties = new List<TitanProperty<DmxNodeProperties>>();

        /// <summary>
        /// Serialized under the name "UId", so renaming the property doesn't change the contract.
        /// </summary>
        [DataMember(Name = "UId")]
        public Guid Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        public int ModuleId
        {
            // The module id is the node type's underlying number; there is no separate module
            // field.
            get { return (int)Type; }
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
        public int DmxLine
        {
            get { return this.dmxLine; }

            set
            {
                this.dmxLine = value;
            }
        }

        [DataMember]
        public List<TitanProperty<DmxNodeProperties>> Properties
        {
            get { return properties; }
            set { properties = value; }
        }

        public bool IsConnected()
        {
            return DmxLine > -1;
        }

        public TitanProperty<DmxNodeProperties> GetPropertyById(DmxNodeProperties id)
        {
            // Returns the first property with that id, or the default when none matches.
            return Properties.FirstOrDefault(p => p.PropertyId == id);
        }

        public AcwDmxNodeKey Key
        {
            get
            {
                return new AcwDmxNodeKey(ModuleId, this.Id);
            }
        }

        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion
    }
}
