/*
 * Equality key for key frame shape change events. Keys match when the shape id, key frame id and
 * change type all match. The hash is computed once and serialized with the fields.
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
		readonly int hashcode;

		[DataMember]
		readonly int shapeId;

		[DataMember]
		readonly int keyFrameId;

		[DataMember]
		readonly AcwShapeChangeType changeType;

		public KeyFrameShapeChangedEventKey(int shapeId, int keyFrameId, AcwShapeChangeType changeType)
		{
			this.shapeId = shapeId;
			this.keyFrameId = keyFrameId;
			this.changeType = changeType;
			// By precedence this is shapeId ^ ((changeType * keyFrameId) << 16). For example,
			// shape 7, key frame 1 and change type 3 give 7 ^ 196608 = 196615. With key frame id 0
			// the hash is just the shape id.
			hashcode = shapeId ^ (int)changeType * keyFrameId << 16;
		}

		public int ShapeId { get { return shapeId; } }
		public int KeyFrameId { get { return keyFrameId; } }
		public AcwShapeChangeType ChangeType { get { return changeType; } }

		public override bool Equals(object obj)
		{
			if (obj is KeyFrameShapeChangedEventKey)
			{
				var key = (KeyFrameShapeChangedEventKey)obj;
				return key.ShapeId == shapeId && key.KeyFrameId == keyFrameId && key.ChangeType == changeType;
			}
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return hashcode;
		}

		public ExtensionDataObject ExtensionData
		{
			get;
			set;
		}
	}
}
