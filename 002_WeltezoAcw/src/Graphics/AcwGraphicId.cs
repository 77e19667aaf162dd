/*
 * Wraps a graphic identifier string as a data contract with an attached type converter. GraphicId
 * holds the serialized value. Equality, hashing, ToString and ConvertToTitanId all read the
 * virtual Id, which returns GraphicId unless a subclass overrides it. Two instances are equal when
 * both Ids are non-null and match as strings. Hash codes follow the same string, with 0 for a null
 * Id.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Graphics
{
    [DataContract]
    [TypeConverter( typeof( AcwGraphicIdTypeConverter ) )]
    public class AcwGraphicId : IExtensibleDataObject
    {
        private string id;

        public AcwGraphicId()
        {
        }

        public AcwGraphicId( AcwGraphicId source )
        {
            GraphicId = source.GraphicId;
        }

        public AcwGraphicId( string value )
        {
            GraphicId = value;
        }

        public virtual string Id
        {
            get { return GraphicId; }
        }

        [DataMember]
        public string GraphicId
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// If this Id is null or obj is not an AcwGraphicId, equality falls back to reference
        /// identity. A non-null Id never equals a null one.
        /// </summary>
        public override bool Equals( object obj )
        {
            var id = obj as AcwGraphicId;

            if ( id != null && Id != null )
            {
                return Id.Equals( id.Id );
            }

            return base.Equals( obj );
        }

        public override int GetHashCode()
        {
            return Id != null ? Id.GetHashCode() : 0;
        }

        public override string ToString()
        {
            return Id;
        }

        public static AcwGraphicId Parse( string value )
        {
            return new AcwGraphicId( value );
        }

        /// <summary>
        /// Accepts a string, an AcwGraphicId or a boxed int. For example, "42" gives 42, while a
        /// null or empty Id, null or any other type gives 0. A non-numeric Id makes int.Parse throw
        /// FormatException.
        /// </summary>
        public static int ConvertToTitanId( Object id )
        {
            if ( id is string )
            {
                id = Parse( (string) id );
            }

            var aid = id as AcwGraphicId;
            if ( aid != null )
            {
                if ( !String.IsNullOrEmpty( aid.Id ) )
                {
                    return int.Parse( aid.Id );
                }

                return 0;
            }

            if ( id is int )
            {
               return (int) id;
            }

            return 0;
        }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
