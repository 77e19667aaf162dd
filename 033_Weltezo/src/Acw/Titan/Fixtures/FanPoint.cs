/*
 * Holds a single X,Y point of a fan curve and converts it to and from two floats, X first, then Y.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Fixtures
{
    [DataContract]
    public class FanPoint : IExtensibleDataObject
    {
        /// <summary>
        /// Leaves both X and Y at 0.
        /// </summary>
        public FanPoint()
        {
        }

        public FanPoint( float x, float y )
        {
            X = x;
            Y = y;
        }
        
        [DataMember]
        public float X
        {
            get;
            set;
        }

        [DataMember]
        public float Y
        {
            get;
            set;
        }

        public float[] ToArray()
        {
            return new float[] { X, Y };
        }

        /// <summary>
        /// Advances the caller's enumerator up to twice and returns null if either value is
        /// missing. A single trailing float is therefore consumed but produces no point.
        /// </summary>
        internal static FanPoint FromArray( IEnumerator<float> pointEnumeartor )
        {
            var point = new FanPoint();
            if (pointEnumeartor.MoveNext())
            {
                point.X = pointEnumeartor.Current;
            }
            else
            {
                return null;
            }

            if (pointEnumeartor.MoveNext())
            {
                point.Y = pointEnumeartor.Current;
            }
            else
            {
                return null;
            }

            return point;
        }

        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        #endregion
    }
}
