/*
 * Titan exception type signalling a wrong-state condition, with only an optional message.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [ DataContract()]
    public class TitanWrongStateException : TitanException
    {
        public TitanWrongStateException()
        {
        }

        public TitanWrongStateException(string message)
            : base(message)
        {
        }
    }
}
