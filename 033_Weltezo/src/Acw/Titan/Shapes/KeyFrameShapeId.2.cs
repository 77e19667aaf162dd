/*
 * Wraps an integer identifier for a key-frame shape in a serializable value type. Empty is a
 * shared instance holding 0.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Shapes
{
    [DataContract]
    public struct KeyFrameShapeId : IExtensibleDataObject
    {
        /// <summary>
        /// Chaining to this() zeroes every field, because a struct constructor must assign all of
        /// them before it sets the auto-property.
        /// </summary>
        public KeyFrameShapeId(int keyFrameShapeId)
            : this()
        {
            this.TitanId = keyFrameShapeId;
        }

        #region properties

        [DataMember]
        public int TitanId { get; set; }

        public static KeyFrameShapeId Empty { get { return empty; } }
        private static KeyFrameShapeId empty = new KeyFrameShapeId(0);

        #endregion

        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        #endregion
    }
}
