/*
 * Serializable two-float point that flattens to [X, Y] and rebuilds itself from a shared float
 * enumerator, consuming two values per point.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Branolia.Titan.Fixtures
{
    [DataContract]
    public class FanPoint: IExtensibleDataObject
    {
        public FanPoint()
        {
        }

        public FanPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        [DataMember]
        public float X { get; set; }

        [DataMember]
        public float Y { get; set; }

        public float[] ToArray()
        {
            return new float[] { X, Y };
        }

        /// <summary>
        /// Calls MoveNext before each read, so the enumerator must sit before the first value;
        /// returns null if either value is missing, even after X has been consumed.
        /// </summary>
        internal static FanPoint FromArray(IEnumerator<float> pointEnumeartor)
        {
            FanPoint result = new FanPoint();
            bool success = pointEnumeartor.MoveNext();
            if (success)
            {
                result.X = pointEnumeartor.Current;
            }
            else
            {
                return null;
            }

            success = pointEnumeartor.MoveNext();
            if (success)
            {
                result.Y = pointEnumeartor.Current;
            }
            else
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Keeps members unknown to this contract so they survive a deserialize-serialize round
        /// trip.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
