using System.IO;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Extensions
{
  /// <summary>
  /// Object copying helpers built on the data contract serializer.
  /// </summary>
  public static class SerializationExtensions
    {
        /// <summary>
        /// Performs a deep copy of the supplied object by serializing the object and
        /// then deserializing that serialized version into a new instance that is
        /// used as the copy.
        ///
        /// It needs to be generic so that it will work on any supplied object
        /// </summary>
        /// <typeparam name="T">The type of the object that is to be cloned</typeparam>
        /// <param name="obj">The object that is to be cloned</param>
        /// <returns>A copy of the object</returns>
        public static T DeepClone<T>( this T obj )
        {
            using ( MemoryStream ms = new MemoryStream() )
            {
                // The serializer is built for the static type T, so an instance of a derived type
                // is serialized only if that type is known to the contract; members without a
                // DataMember attribute are not copied.
                DataContractSerializer ser = new DataContractSerializer( typeof( T ) );
                ser.WriteObject( ms, obj );
                // Rewind so reading starts at the first byte that was written.
                ms.Seek( 0, SeekOrigin.Begin );
                return (T) ser.ReadObject( ms );
            }
        }
    }
}
