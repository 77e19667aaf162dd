/*
 * Equality key for shape fixture events. Keys match when the shape id, fixture id and change type
 * all match. The hash is fixed in the constructor and serialized with the fields.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Shapes.Events
{
	[DataContract]
	public sealed class ShapeFixtureChangedEventKey : IExtensibleDataObject
	{
		[DataMember]
		readonly int hashcode;

		[DataMember]
		readonly int shapeId;

		[DataMember]
		readonly int fixtureId;

		[DataMember]
		readonly AcwShapeFixtureChangeType changeType;

		public ShapeFixtureChangedEventKey(int shapeId, int fixtureId, AcwShapeFixtureChangeType changeType)
		{
			this.shapeId = shapeId;
			this.fixtureId = fixtureId;
			this.changeType = changeType;
			// By precedence this is shapeId ^ ((changeType * fixtureId) << 16). For example, shape
			// 3, fixture 4 and change type 2 give 3 ^ (8 << 16) = 524291. With fixture id 0 the
			// change type drops out of the hash.
			hashcode = shapeId ^ (int)changeType * fixtureId << 16;
		}

		public int ShapeId { get { return shapeId; } }
		public int FixtureId { get { return fixtureId; } }
		public AcwShapeFixtureChangeType ChangeType { get { return changeType; } }

		public override bool Equals(object obj)
		{
			if (obj is ShapeFixtureChangedEventKey)
			{
				var key = (ShapeFixtureChangedEventKey)obj;
				return key.ShapeId == shapeId && key.FixtureId == fixtureId && key.ChangeType == changeType;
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
