/*
 * Equality key for shape change events. Two keys match when both the shape id and the change type
 * match. The hash is computed once in the constructor and is serialized with the fields.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Shapes.Events
{
	[DataContract]
	public sealed class ShapeChangedEventKey : IExtensibleDataObject
	{
		[DataMember]
		readonly int hashcode;

		[DataMember]
		readonly int shapeId;

		[DataMember]
		readonly AcwShapeChangeType changeType;

		public ShapeChangedEventKey(int shapeId, AcwShapeChangeType changeType)
		{
			this.shapeId = shapeId;
			this.changeType = changeType;
			// Shift binds tighter than XOR, so this is shapeId ^ (changeType << 16). For example,
			// shape 5 with change type 2 gives 5 ^ 131072 = 131077.
			hashcode = shapeId ^ (int)changeType << 16;
		}

		public int ShapeId { get { return shapeId; } }
		public AcwShapeChangeType ChangeType { get { return changeType; } }

		public override bool Equals(object obj)
		{
			if (obj is ShapeChangedEventKey)
			{
				var key = (ShapeChangedEventKey)obj;
				return key.ShapeId == shapeId && key.ChangeType == changeType;
			}
			// Any other type falls back to reference equality, which is false here.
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
