using System.Runtime.Serialization;

namespace Weltezo.Branolia.Titan
{
#if !UseOld
    [DataContract]
    public class TitanLoadShowNodeUnavailableException : TitanLoadShowException
    {
        public TitanLoadShowNodeUnavailableException() : base()
        { }

        public TitanLoadShowNodeUnavailableException(string message)
            : base(message)
        { }
    }
#endif
}
