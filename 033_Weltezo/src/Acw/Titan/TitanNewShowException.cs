/*
 * Titan exception type for new-show failures, holding only an optional message.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class TitanNewShowException : TitanException
    {
        public TitanNewShowException()
        {

        }

        public TitanNewShowException(string message)
            : base(message)
        {

        }
    }
}
