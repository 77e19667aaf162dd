/*
 * Identifies a shape change by shape, key frame and change type, so that events can be compared or
 * used as hash keys. The hash is computed once in the constructor and stored as a data member, so
 * it travels with the serialized key.
 */
using System;
using System.Runtime.Serialization;
using Weltezo.Acw.Titan.Shapes.Events;

namespace Weltezo.Acw.Titan.Shapes
{
    [DataContract]
    public sealed class KeyFrameShapeChangedEventKey : IExtensibleDataObject
    {
        [DataMember] 
        private readonly int hashcode;
        [DataMember]
        private readonly int shapeId;
        [DataMember]
        private readonly int keyFrameId;
        [DataMember]
        private readonly AcwShapeChangeType changeType;

        public KeyFrameShapeChangedEventKey(int shapeId, int keyFrameId, AcwShapeChangeType changeType)
        {
            this.shapeId = shapeId;
            this.keyFrameId = keyFrameId;
            this.changeType = changeType;
            // Shift binds tighter than XOR, so the product lands in the upper bits. For example,
            // shapeId 5, a change type whose value is 2 and keyFrameId 3 give 5 ^ (6 << 16) =
            // 393221. A zero key frame leaves just shapeId.
            hashcode = (int)(shapeId ^ ((int)changeType*keyFrameId)<<16);
        }

        public int ShapeId
        {
            get { return shapeId; }
		}

        public int KeyFrameId
        {
            get { return keyFrameId; }
        }

        public AcwShapeChangeType ChangeType
        {
            get { return changeType; }
        }
		
        public override bool Equals(object obj)
        {
            if (obj is KeyFrameShapeChangedEventKey)
            {
                KeyFrameShapeChangedEventKey key = (KeyFrameShapeChangedEventKey)obj;
                return key.ShapeId == shapeId &&
                       key.KeyFrameId == keyFrameId &&
                       key.ChangeType == this.changeType;
            }
            else
            {
                // Objects of other types fall back to object.Equals, which compares references.
                return base.Equals(obj);
            }
        }

        public override int GetHashCode()
        {
            return hashcode;
        }

        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        #endregion
    }
}
