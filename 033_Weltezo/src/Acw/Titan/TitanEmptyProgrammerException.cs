/*
 * Titan exception type for an empty programmer, carrying only an optional message.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class TitanEmptyProgrammerException : TitanException
    {

        public TitanEmptyProgrammerException() { }

        public TitanEmptyProgrammerException(string message)
            : base(message)
        {

        }
    }
}
