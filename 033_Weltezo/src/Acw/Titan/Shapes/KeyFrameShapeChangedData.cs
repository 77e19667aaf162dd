using System;
using System.Runtime.Serialization;

using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.Shapes.Events;

namespace Weltezo.Acw.Titan.Shapes
{
	/// <summary>
	/// An object representing the data within a KeyFrameShape changed event
	/// </summary>
	[DataContractAttribute]
	public class KeyFrameShapeChangedData : AcwEventData
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public KeyFrameShapeChangedData() { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param title="changeType"></param>
		/// <param title="shapeId"></param>
		public KeyFrameShapeChangedData(AcwShapeChangeType changeType, int shapeId)
		{
			// This overload leaves KeyFrameId and PropertyId at 0 and their defaults.
			ShapeId = shapeId;
			ChangeType = changeType;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param title="changeType"></param>
		/// <param title="shapeId"></param>
		/// <param title="keyFrameId"></param>
		public KeyFrameShapeChangedData(AcwShapeChangeType changeType, int shapeId, int keyFrameId)
		{
			ShapeId = shapeId;
			KeyFrameId = keyFrameId;
			ChangeType = changeType;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param title="changeType"></param>
		/// <param title="shapeId"></param>
		/// <param title="propertyId"></param>
		public KeyFrameShapeChangedData(AcwShapeChangeType changeType, int shapeId, AcwKeyFrameShapeProperty propertyId)
			: this(changeType, shapeId)
		{
			// Runs after the chained constructor has set ShapeId and ChangeType.
			PropertyId = propertyId;
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param title="changeType"></param>
		/// <param title="shapeId"></param>
		/// <param title="keyFrameId"></param>
		/// <param title="propertyId"></param>
		public KeyFrameShapeChangedData(AcwShapeChangeType changeType, int shapeId, int keyFrameId, AcwKeyFrameShapeProperty propertyId)
			: this(changeType, shapeId, keyFrameId)
		{
			PropertyId = propertyId;
		}

		/// <summary>
		/// Builds the key that is used to filter duplicate events being processed
		/// </summary>
		/// <returns>An object that implements the GetHashCode and Equals methods.</returns>
		public override Object BuildKey()
		{
			// PropertyId is not part of the key. Two events for the same shape, key frame and
			// change type therefore count as duplicates even when they name different properties.
			// The key reads the current property values on each call.
			return new KeyFrameShapeChangedEventKey(ShapeId, KeyFrameId, ChangeType);
		}

		/// <summary>
		/// Gets or sets the shapeId
		/// </summary>
		[DataMember]
		public Int32 ShapeId { get; set; }
		/// <summary>
		/// Gets or sets the keyFrameId
		/// </summary>
		[DataMember]
		public Int32 KeyFrameId { get; set; }

		/// <summary>
		/// Gets or sets the changeType
		/// </summary>
		[DataMember]
		public AcwShapeChangeType ChangeType { get; set; }

		/// <summary>
		/// Gets or sets the propertyId
		/// </summary>
		[DataMember]
		public AcwKeyFrameShapeProperty PropertyId { get; set; }
	}
}
