/*
 * Serializable exception that carries a clashing user number. One constructor builds a standard
 * "already in use" message from the number's ToString, and the other takes the caller's own
 * message.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Exceptions
{
    [DataContract]
    public class TitanUserNumberException:TitanException
    {
        public TitanUserNumberException( AcwUserNumber userNumber ) : base( String.Format("The user number {0} is already in use by another entity.",userNumber.ToString()))
        {
            this.UserNumber = userNumber;
        }

        public TitanUserNumberException( AcwUserNumber userNumber, string message )
            : base( message )
        {
            this.UserNumber = userNumber;
        }

        [DataMember]
        public AcwUserNumber UserNumber { get; set; }
    }
}
