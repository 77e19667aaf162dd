/*
 * Carries the details of one key-frame shape change as a serializable event payload. Each
 * constructor with arguments builds the event Key from the shape id, key frame id and change type,
 * then copies those values into data members. The overloads that take a property id chain to those
 * constructors and then set PropertyId.
 */
using System.Runtime.Serialization;
using Weltezo.Acw.Events;
using Weltezo.Acw.Titan.Shapes.Events;

namespace Weltezo.Acw.Titan.Shapes
{
    [DataContract]
    public class KeyFrameShapeChangedData : AcwEventData
    {
        #region constructors
        
        /// <summary>
        /// The parameterless form leaves Key unset and every property at its default.
        /// </summary>
        public KeyFrameShapeChangedData()
        {
        }
        
        public KeyFrameShapeChangedData(AcwShapeChangeType changeType, int shapeId)
        {
            // Without a key frame the key uses 0, so it equals the key for an explicit key frame 0
            // with the same shape and change type.
            this.Key = new KeyFrameShapeChangedEventKey(shapeId, 0, changeType);
            ShapeId = shapeId;
            ChangeType = changeType;
        }

        public KeyFrameShapeChangedData(AcwShapeChangeType changeType, int shapeId, int keyFrameId)
        {
            this.Key = new KeyFrameShapeChangedEventKey(shapeId, keyFrameId, changeType);
            ShapeId = shapeId;
            KeyFrameId = keyFrameId;
            ChangeType = changeType;
        }

        public KeyFrameShapeChangedData(AcwShapeChangeType changeType, int shapeId, AcwKeyFrameShapeProperty propertyId)
            : this(changeType, shapeId)
		{
			this.PropertyId = propertyId;
		}

		public KeyFrameShapeChangedData(AcwShapeChangeType changeType, int shapeId, int keyFrameId, AcwKeyFrameShapeProperty propertyId)
            : this(changeType, shapeId, keyFrameId)
        {
            this.PropertyId = propertyId;
		}

        #endregion

        #region properties

        [DataMember]
        public int ShapeId
        {
            get;
            set;
        }

        [DataMember]
        public int KeyFrameId
        {
            get;
            set;
        }

        [DataMember]
        public AcwShapeChangeType ChangeType
        {
            get;
            set;
        }

        [DataMember]
        public AcwKeyFrameShapeProperty PropertyId
        {
            get;
            set;
        }

        #endregion
    }
}
