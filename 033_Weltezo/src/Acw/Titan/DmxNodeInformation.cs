/*
 * Serializable record for a DMX node keyed by Guid, plus the value-type key used to look nodes up
 * by module and node. A node's ModuleId is the numeric value of its Type. Key combines that number
 * with the Guid into an AcwDmxNodeKey whose equality and hash come from the module id and the
 * Guid's hash. A DmxLine of -1 means unconnected, and GetPropertyById searches the property list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class DmxNodeInformation : IExtensibleDataObject
    {
        /// <summary>
        /// The contract name "UId" differs from the property name; keep it when renaming.
        /// </summary>
        [DataMember(Name = "UId")]
        public Guid Id { get { return id; } set { id = value; } }
        private Guid id = Guid.Empty;

        /// <summary>
        /// Derived from Type rather than stored, so changing Type also changes Key.
        /// </summary>
        public int ModuleId { get { return (int)Type; } }

        [DataMember]
        public string DfeNodeId { get; set; }

        [DataMember]
        public string Name { get { return name; } set { name = value; } }
        private string name = string.Empty;


        [DataMember]
        public bool Faulted { get { return faulted; } set { faulted = value; } }
        private bool faulted = false;

        [DataMember]
        public DmxNodeTypes Type { get { return type; } set { type = value; } }
        /// <summary>
        /// None until a type is set or deserialized, which gives ModuleId the numeric value of
        /// None.
        /// </summary>
        private DmxNodeTypes type = DmxNodeTypes.None;

        [DataMember]
        public int DmxLine { get { return dmxLine; } set { dmxLine = value; } }
        private int dmxLine = -1;

        [DataMember]
        public List<TitanProperty<DmxNodeProperties>> Properties { get { return this.properties; } set { this.properties = value; } }
        private List<TitanProperty<DmxNodeProperties>> properties = new List<TitanProperty<DmxNodeProperties>>();

        public bool IsConnected()
        {
            // Any line from 0 up counts as connected; the default -1 does not.
            return DmxLine > -1;
        }

        public TitanProperty<DmxNodeProperties> GetPropertyById(DmxNodeProperties id)
        {
            // If several properties share an id, the first one wins; the default is returned when
            // none match.
            return Properties.FirstOrDefault(p => p.PropertyId == id);
        }

        public AcwDmxNodeKey Key
        {
            get { return new AcwDmxNodeKey(this.ModuleId, this.Id); }
        }

        #region - TitanNet -

        [NonSerialized]
        private ExtensionDataObject extensionData;
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get { return extensionData; }
            set { extensionData = value; }
        }

        #endregion
    }

    [Serializable]
    public struct AcwDmxNodeKey : IEquatable<AcwDmxNodeKey>
    {
        private readonly int _moduleId;
        private readonly int _nodeId;
        private readonly int _hashCode;

        public static bool operator ==(AcwDmxNodeKey x, AcwDmxNodeKey y) => x.Equals(y);
        public static bool operator !=(AcwDmxNodeKey x, AcwDmxNodeKey y) => !(x == y);

        public AcwDmxNodeKey(int moduleId, Guid nodeId)
        {
            _moduleId = moduleId;
            // Stores the Guid's hash, so keys built from different Guids with equal hashes are
            // equal.
            _nodeId = nodeId.GetHashCode();
            // The module id is shifted into the upper 16 bits and XORed with the node hash; module
            // 1 contributes 65536.
            _hashCode = (_moduleId << 16) ^ _nodeId;
        }

        public int ModuleId { get { return _moduleId; } }
        public int NodeId { get { return _nodeId; } }

        public override int GetHashCode()
        {
            return _hashCode;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (obj is AcwDmxNodeKey)
            {
                AcwDmxNodeKey other = (AcwDmxNodeKey)obj;
                return other._moduleId == _moduleId && other._nodeId == _nodeId;
            }

            return false;
        }

        public bool Equals(AcwDmxNodeKey other)
        {
            if ((object)other == null)
                return false;

            return other._moduleId == _moduleId && other._nodeId == _nodeId;
        }
    }
}
