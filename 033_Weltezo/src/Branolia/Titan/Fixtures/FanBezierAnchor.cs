/*
 * Serializable anchor of a Bezier path, holding an on-path position and two control points as
 * FanPoint values. ToArray and FromArray flatten and rebuild an anchor as six floats in the order
 * first control, position, second control. FromArray reads from a shared enumerator, so several
 * anchors can be read one after another from a single sequence.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;

namespace Weltezo.Branolia.Titan.Fixtures
{
    [DataContract]
    public class FanBezierAnchor: IExtensibleDataObject
    {
        private FanPoint position = new FanPoint();
        private FanPoint firstControl = new FanPoint();
        private FanPoint secondControl = new FanPoint();

        public FanBezierAnchor()
        {            
        }

        /// <summary>
        /// Arguments come in position-first order, unlike the flattened order used by ToArray and
        /// FromArray.
        /// </summary>
        public FanBezierAnchor(float positionX, float positionY, float firstContolX, float firstControlY, float secondControlX, float secondControlY)
        {
            Position = new FanPoint(positionX, positionY);
            FirstControl = new FanPoint(firstContolX, firstControlY);
            SecondControl = new FanPoint(secondControlX, secondControlY);
        }

        [DataMember]
        public FanPoint Position
        {
            get { return position; }
            set { position = value; }
        }

        [DataMember]
        public FanPoint FirstControl
        {
            get { return firstControl; }
            set { firstControl = value; }
        }

        [DataMember]
        public FanPoint SecondControl
        {
            get { return secondControl; }
            set { secondControl = value; }
        }

        /// <summary>
        /// All three points must be non-null; with position (5,6) and controls (1,2) and (3,4), the
        /// result is [1,2,5,6,3,4].
        /// </summary>
        public float[] ToArray()
        {
            List<float> points = new List<float>();

            points.AddRange(this.FirstControl.ToArray());
            points.AddRange(this.Position.ToArray());
            points.AddRange(this.SecondControl.ToArray());

            return points.ToArray();
        }

        /// <summary>
        /// Returns null as soon as the enumerator runs out, leaving it advanced past whatever
        /// values were already consumed.
        /// </summary>
        internal static FanBezierAnchor FromArray(IEnumerator<float> pointEnumeartor)
        {
            FanBezierAnchor anchor = new FanBezierAnchor();

            anchor.FirstControl = FanPoint.FromArray(pointEnumeartor);
            if (anchor.FirstControl == null)
                return null;
            anchor.Position = FanPoint.FromArray(pointEnumeartor);
            if (anchor.Position == null)
                return null;
            anchor.SecondControl = FanPoint.FromArray(pointEnumeartor);
            if (anchor.SecondControl == null)
                return null;

            return anchor;
        }

        /// <summary>
        /// Keeps members unknown to this contract so they survive a deserialize-serialize round
        /// trip.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
