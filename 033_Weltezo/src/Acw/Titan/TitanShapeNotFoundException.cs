using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// The missing shape id is a data member, so it is serialized with the exception. The
    /// parameterless constructor leaves it at 0.
    /// </summary>
    [DataContract]
    public class TitanShapeNotFoundException : TitanNotFoundException
    {
        int shapeId;

        public TitanShapeNotFoundException()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="TitanShapeNotFoundException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="shapeId">The shape ID that could not be found.</param>
        public TitanShapeNotFoundException(string message, int shapeId) : base(message)
        {
            ShapeId = shapeId;
        }

        [DataMember]
        public int ShapeId
        {
            get { return shapeId; }
            set { shapeId = value; }
        }
    }
}
