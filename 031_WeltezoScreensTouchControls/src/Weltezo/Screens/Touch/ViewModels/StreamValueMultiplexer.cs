using System;
using System.Linq;
using Weltezo.Acw.Titan;

namespace Weltezo.Screens.Touch.ViewModels
{
    /// <summary>
    /// One value for each output stream of a handle (live, A/B...), for the fader mimics. A
    /// stream that was never set reads as default(T).
    /// </summary>
    public struct StreamValueMultiplexer<T> where T : IComparable<T>
    {
        private T[] values;

        /// <summary>
        /// The value of the live stream.
        /// </summary>
        public StreamValueMultiplexer(T liveValue) : this((AcwOutputStream.Live, liveValue))
        {
        }

        public StreamValueMultiplexer(params (AcwOutputStream stream, T value)[] streamValues)
        {
            values = new T[(int)AcwOutputStream.StreamCount];
            foreach (var streamValue in streamValues)
            {
                values[(int)streamValue.stream] = streamValue.value;
            }
        }

        public T this[AcwOutputStream stream]
        {
            get => values != null && (int)stream < values.Length ? values[(int)stream] : default(T);
            set
            {
                if (values == null)
                {
                    values = new T[(int)AcwOutputStream.StreamCount];
                }

                values[(int)stream] = value;
            }
        }

        /// <summary>
        /// The highest value of all streams.
        /// </summary>
        public T Maximum => values == null ? default(T) : values.Aggregate((a, b) => b.CompareTo(a) > 0 ? b : a);

        public bool Equals(ref StreamValueMultiplexer<T> other)
        {
            if (values == null || other.values == null)
            {
                return values == other.values;
            }

            return values.SequenceEqual(other.values);
        }
    }
}
