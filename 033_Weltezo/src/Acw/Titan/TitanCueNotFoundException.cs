/*
 * Titan exception for a missing cue, carrying only a message and no cue id.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    [DataContract]
    public class TitanCueNotFoundException : TitanException
    {

        public TitanCueNotFoundException() { }

        public TitanCueNotFoundException(string message)
            : base(message)
        {
        }

    }
}
