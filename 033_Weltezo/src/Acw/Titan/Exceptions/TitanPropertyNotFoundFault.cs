/*
 * Serializable fault reporting a missing property; the message constructor copies one text into
 * both Message and UserMessage, and PropertyId names the property.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Exceptions
{
    [DataContract]
    public class TitanPropertyNotFoundFault : TitanException
    {
        public TitanPropertyNotFoundFault()
        {

        }

        public TitanPropertyNotFoundFault( string message )
        {
            this.Message = message;
            this.UserMessage = message;
        }

        [DataMember]
        public string PropertyId { get; set; }
    }
}
