using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan
{
    /// <summary>
    /// Holds one value per output stream (<see cref="AcwOutputStream.StreamCount"/> of them), each made
    /// by the given function when the multiplexer is created.
    /// </summary>
    [DataContract]
    public class CustomInitStreamMultiplexer<T>
    {
        [DataMember]
        private T[] values = new T[(int)AcwOutputStream.StreamCount];

        public CustomInitStreamMultiplexer(Func<T> init)
        {
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = init();
            }
        }

        public T this[AcwOutputStream stream]
        {
            get { return values[(int)stream]; }
        }
    }
}
