/*
 * Represents one anchor of a cubic Bezier fan curve: a point on the curve plus the control points
 * on either side of it. It also packs the anchor to and from a flat sequence of floats. ToArray
 * writes six floats in the order first control, position, second control. FromArray reads them
 * back in the same order from a shared enumerator, so consecutive anchors can be read from one
 * stream.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Fixtures
{
    [DataContract]
    public class FanBezierAnchor : IExtensibleDataObject
    {
        /// <summary>
        /// Each point starts at (0,0) for objects built with new. Deserialisation does not run
        /// these initialisers, so a member missing from the stream stays null.
        /// </summary>
        private FanPoint position = new FanPoint();
        private FanPoint firstControl = new FanPoint();
        private FanPoint secondControl = new FanPoint();

        public FanBezierAnchor()
        {
        }

        /// <summary>
        /// The arguments take the position first, but ToArray and FromArray put the first control
        /// first. For example, new FanBezierAnchor(1, -1, 0.66f, -0.33f, 1, -1) packs as 0.66,
        /// -0.33, 1, -1, 1, -1.
        /// </summary>
        public FanBezierAnchor(float positionX, float positionY, float firstContolX, float firstControlY, float secondControlX, float secondControlY)
        {
            Position = new FanPoint( positionX, positionY );
            FirstControl = new FanPoint( firstContolX, firstControlY );
            SecondControl = new FanPoint( secondControlX, secondControlY );
        }
        
        [DataMember]
        public FanPoint Position
        {
            get
            {
                return position;
            }
            set 
            {
                position = value;
            }
        }

        [DataMember]
        public FanPoint FirstControl
        {
            get
            {
                return firstControl;
            }
            set
            {
                firstControl = value;
            }
        }

        [DataMember]
        public FanPoint SecondControl
        {
            get
            {
                return secondControl;
            }
            set
            {
                secondControl = value;
            }
        }

        public float[] ToArray()
        {
            var retVal = new List<float>();
            retVal.AddRange( this.FirstControl.ToArray() );
            retVal.AddRange( this.Position.ToArray() );
            retVal.AddRange( this.SecondControl.ToArray() );
            return retVal.ToArray();
        }

        /// <summary>
        /// Consumes two floats per point from the caller's enumerator. If the enumerator runs out
        /// partway, the anchor is dropped and null is returned. Any floats already read stay
        /// consumed.
        /// </summary>
        internal static FanBezierAnchor FromArray( IEnumerator<float> pointEnumeartor )
        {
            var retVal = new FanBezierAnchor();
            retVal.FirstControl = FanPoint.FromArray( pointEnumeartor );
            if (retVal.FirstControl == null)
            {
                return null;
            }
            retVal.Position = FanPoint.FromArray( pointEnumeartor );
            if (retVal.Position == null)
            {
                return null;
            }
            retVal.SecondControl = FanPoint.FromArray( pointEnumeartor );
            if (retVal.SecondControl == null)
            {
                return null;
            }
            return retVal;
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
