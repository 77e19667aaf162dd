/*
 * Value key that identifies a DMX node by a module number plus the hash of the node's Guid, so it
 * can be used as a dictionary key.
 */
using System;

namespace Weltezo.Acw.Titan
{
    [Serializable]
    public struct AcwDmxNodeKey : IEquatable<AcwDmxNodeKey>
    {
        readonly int _moduleId;

        readonly int _nodeId;

        readonly int _hashCode;

        public AcwDmxNodeKey(int moduleId, Guid nodeId)
        {
            _moduleId = moduleId;
            // Only the Guid's hash is kept, so keys built from different Guids whose hashes match
            // compare equal.
            _nodeId = nodeId.GetHashCode();
            // The module id goes into the upper 16 bits and is XORed with the node hash; module 2
            // adds 2 << 16 = 131072 before the XOR.
            _hashCode = (_moduleId << 16) ^ _nodeId;
        }

        public int ModuleId
        {
            get { return _moduleId; }
        }

        public int NodeId
        {
            get { return _nodeId; }
        }

        public override int GetHashCode()
        {
            return _hashCode;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) {
                return false;
            }

            if (obj is AcwDmxNodeKey) {
                AcwDmxNodeKey key = (AcwDmxNodeKey)obj;
                return key._moduleId == _moduleId && key._nodeId == _nodeId;
            }

            return false;
        }

        public static bool operator ==(AcwDmxNodeKey x, AcwDmxNodeKey y)
        {
            // Both operators delegate to the typed Equals, so they compare module id and node hash
            // only.
            return x.Equals(y);
        }

        public static bool operator !=(AcwDmxNodeKey x, AcwDmxNodeKey y)
        {
            return !(x == y);
        }

        public bool Equals(AcwDmxNodeKey other)
        {
            if (other == null) {
                return false;
            }

            return other._moduleId == _moduleId && other._nodeId == _nodeId;
        }
    }
}
