/*
 * Describes a fan curve as a chain of cubic Bezier anchors and evaluates it at a position.
 * GetScale first finds the section whose two anchors surround the position. It then evaluates that
 * section's Bezier using only the Y values of the anchors and their inner control points, with the
 * position mapped linearly onto the section. ToArray and FromArray flatten anchors to six floats
 * each and rebuild them, and Flat and Linear supply shared preset curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Fixtures
{
    [DataContract]
    public class FanCurve : IExtensibleDataObject
    {   
        [DataMember]
        public List<FanBezierAnchor> Anchors
        {
            get
            {
                return anchors;
            }
            set
            {
                anchors = value;
            }
        }

        public float[] ToArray()
        {
            var retValList = new List<float>();
            // The output holds six floats per anchor, so an empty Anchors list yields an empty
            // array.
            foreach (FanBezierAnchor anchor in Anchors)
            {
                retValList.AddRange( anchor.ToArray() );
            }

            var retVal = retValList.ToArray();
            return retVal;
        }

        public static FanCurve FromArray( IEnumerable<float> points )
        {
            var retVal = new FanCurve();

            // One enumerator is shared across all anchors, so each FromArray call continues where
            // the previous one stopped. Reading ends at the first incomplete anchor: 14 floats
            // give two anchors, and the last two floats are ignored.
            using (var pointEnumeartor = points.GetEnumerator())
            {
                while(true)
                {
                    var anchor = FanBezierAnchor.FromArray( pointEnumeartor );
                    if (anchor == null)
                        break;
                    retVal.Anchors.Add( anchor );
                }
            }
            return retVal;
        }

        public float GetScale( float position )
        {
            return FanScaler( position, FindSectionInRange( position ) );
        }

        /// <summary>
        /// Advances only while the next anchor's X is strictly below the position. A position equal
        /// to an anchor's X therefore stays in the section ending there; with anchors at 0 and 1,
        /// position 1 returns index 0.
        /// </summary>
        protected int FindSectionInRange( float position )
        {
            int index = 0;
            while (index+1 < this.Anchors.Count && this.Anchors[ index+1 ].Position.X < position)
            {
                ++index;
            }
            return index;
        }

        
        /// <summary>
        /// The X values of the control points are never read. t = (position - X0) / (X1 - X0), so
        /// the curve is evaluated as though it moves evenly along X. For Linear at 0.5, t = 0.5 and
        /// the result is 0.125·1 + 0.375·0.33 + 0.375·(-0.33) + 0.125·(-1) = 0.
        /// </summary>
        protected float FanScaler( float position, int anchorIndex )
        {
            var firstPoint = Anchors[anchorIndex];
            var secondPoint = Anchors[anchorIndex + 1];

            // position between 0..1 from first position to second
            position = (position - firstPoint.Position.X) * (1.0f / (secondPoint.Position.X - firstPoint.Position.X) );

            // calculate the potion 
            float retVal = (float)(Math.Pow( 1.0 - position, 3 ) * firstPoint.Position.Y +
                3.0 * Math.Pow( 1.0 - position, 2 ) * position * firstPoint.SecondControl.Y +
                3.0f * (1.0f - position) * Math.Pow( position, 2 ) * secondPoint.FirstControl.Y +
                Math.Pow( position, 3 ) * secondPoint.Position.Y);
            return retVal;

        }

        private List<FanBezierAnchor> anchors = new List<FanBezierAnchor>();

        /// <summary>
        /// Built on first access and then cached, so every caller receives the same instance, and
        /// adding to its Anchors changes the preset for all later users. Every Y value is 1, so
        /// GetScale returns 1 across the section.
        /// </summary>
        public static FanCurve Flat
        {
            get
            {
                if (flat == null)
                {
                    flat = new FanCurve();
                    flat.Anchors.Add( new FanBezierAnchor( 0.0f, 1.0f, 0.0f, 1.0f, 0.0f, 1.0f ) );
                    flat.Anchors.Add( new FanBezierAnchor( 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f ) );
                }
                return flat;
            }
        }

        public static FanCurve Linear
        {
            get
            {
                if (linear == null)
                {
                    linear = new FanCurve();
                    linear.Anchors.Add( new FanBezierAnchor( 0.0f, 1.0f, 0.0f, 1.0f, 0.33f, 0.33f ) );
                    linear.Anchors.Add( new FanBezierAnchor( 1.0f, -1.0f, 0.66f, -0.33f, 1.0f, -1.0f ) );
                }
                return linear;
            }
        }

        private static FanCurve flat;
        private static FanCurve linear;
        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData
        {
            get;
            set;
        }

        #endregion
    }
}
