/*
 * Models a fan curve as an ordered list of cubic Bezier anchors, which GetScale evaluates at a
 * position along X. FindSectionInRange picks the pair of neighbouring anchors around the position,
 * and FanScaler evaluates the Bezier between them from their Y values alone. ToArray and FromArray
 * convert anchors to and from a flat sequence of six floats per anchor. Five static properties
 * build preset curves on first use and cache them in the static fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Fixtures
{
    [DataContract]
    public class FanCurve: IExtensibleDataObject
    {
        /// <summary>
        /// These cache the preset properties. Each field is filled on its first read and reused
        /// afterwards, so every preset is a shared instance.
        /// </summary>
        private static FanCurve flat;
        private static FanCurve linear;
        private static FanCurve pullEnd;
        private static FanCurve mirror;
        private static FanCurve wings;

        /// <summary>
        /// Objects built with new start with an empty list. Deserialisation skips field
        /// initialisers, so a stream without Anchors leaves this null.
        /// </summary>
        private List<FanBezierAnchor> anchors = new List<FanBezierAnchor>();

        [DataMember]
        public List<FanBezierAnchor> Anchors
        {
            get { return anchors; }
            set { anchors = value; }
        }

        public float[] ToArray()
        {
            List<float> points = new List<float>();

            foreach (FanBezierAnchor anchor in anchors)
            {
                points.AddRange(anchor.ToArray());
            }

            return points.ToArray();
        }

        /// <summary>
        /// Returns a curve holding every complete anchor found in the sequence. An empty sequence
        /// gives an empty curve, and any leftover floats short of six are discarded.
        /// </summary>
        public static FanCurve FromArray(IEnumerable<float> points)
        {
            FanCurve curve = new FanCurve();

            using (var pointsEnumerator = points.GetEnumerator()) {
                while(true) {
                    FanBezierAnchor anchor = FanBezierAnchor.FromArray(pointsEnumerator);
                    if (anchor == null) {
                        break;
                    }
                    curve.Anchors.Add(anchor);
                }
                    

            }
            return curve;
        }

        public float GetScale(float position)
        {
            return this.FanScaler(position, FindSectionInRange(position));
        }

        /// <summary>
        /// The strict less-than keeps a position landing on an anchor in the section that ends at
        /// that anchor. For Wings at 0.5, anchors 1 and 2 (X 0.33) are passed and anchor 3 (X 0.67)
        /// is not. The search returns index 2, so the section runs from 0.33 to 0.67.
        /// </summary>
        protected int FindSectionInRange(float position)
        {
            int index = 0;

            while (index + 1 < this.Anchors.Count && this.Anchors[index + 1].Position.X < position)
            {
                ++index;
            }

            return index;
        }

        /// <summary>
        /// Needs anchorIndex + 1 to exist, so the curve must have at least two anchors. Control
        /// point X values are ignored; only Y values shape the result. For PullEnd at 0.5, t = 0.5
        /// and the result is 0.375·0.33 + 0.375·0.66 + 0.125·1 ≈ 0.496.
        /// </summary>
        protected float FanScaler(float position, int anchorIndex)
        {
            var first = this.Anchors[anchorIndex];
            var second = this.Anchors[anchorIndex + 1];

            // Maps the position linearly so the section's first anchor is t = 0 and its second is
            // t = 1. A position outside the section gives a t outside 0..1.
            position = (position - first.Position.X) * (1 / (second.Position.X - first.Position.X));

            //// Evaluate the bezier curve.
            //// B(t) = [P(0)]*[(1-t)^3] + 3*[A(2)]*(1-t)^2)*t + 3*[A(3)]*(1-t)*t^2 + [P(1)]*t^3
            //// http://en.wikipedia.org/wiki/B%C3%A9zier_curve#Cubic_B.C3.A9zier_curves
            return (float)(Math.Pow((1.0f - position), 3) * first.Position.Y + 
                           3 * Math.Pow((1.0f - position), 2) * position * first.SecondControl.Y + 
                           3 * (1.0f - position) * Math.Pow(position, 2) * second.FirstControl.Y +
                           Math.Pow(position, 3) * second.Position.Y);
        }

        /// <summary>
        /// Returns a flat default fan curve
        /// </summary>
        public static FanCurve Flat
        {
            get
            {
                if (flat == null)
                {
                    flat = new FanCurve();
                    flat.Anchors.Add(new FanBezierAnchor(0f, 1f, 0f, 1f, 0f, 1f));
                    flat.Anchors.Add(new FanBezierAnchor(1f, 1f, 1f, 1f, 1f, 1f));
                }
                return flat;
            }
        }

        /// <summary>
        /// Returns a linear default fan curve
        /// </summary>
        public static FanCurve Linear
        {
            get
            {
                if (linear == null)
                {
                    linear = new FanCurve();
                    linear.Anchors.Add(new FanBezierAnchor(0f, 1f, 0f, 1f, 0.33f, 0.33f));
                    linear.Anchors.Add(new FanBezierAnchor(1f, -1f, 0.66f, -0.33f, 1f, -1f));
                }
                return linear;
            }
        }

        /// <summary>
        /// Returns a pull end default fan curve
        /// </summary>
        public static FanCurve PullEnd
        {
            get
            {
                if (pullEnd == null)
                {
                    pullEnd = new FanCurve();
                    pullEnd.Anchors.Add(new FanBezierAnchor(0f, 0f, 0f, 0f, 0.33f, 0.33f));
                    pullEnd.Anchors.Add(new FanBezierAnchor(1f, 1f, 0.66f, 0.66f, 1f, 1f));
                }
                return pullEnd;
            }
        }

        /// <summary>
        /// Returns a mirror default fan curve
        /// </summary>
        public static FanCurve Mirror
        {
            get
            {
                if (mirror == null)
                {
                    mirror = new FanCurve();
                    // The two anchors at X 0.5 form a zero-width step from 1 down to -1. The
                    // search never stops between them, because passing the first also requires the
                    // second's X to be below the position. As a result, FanScaler never divides by
                    // that zero width.
                    mirror.Anchors.Add(new FanBezierAnchor(0f, 1f, 0f, 1f, 0f, 1f));
                    mirror.Anchors.Add(new FanBezierAnchor(0.5f, 1f, 0.5f, 1f, 0.5f, 1f));
                    mirror.Anchors.Add(new FanBezierAnchor(0.5f, -1f, 0.5f, -1f, 0.5f, -1f));
                    mirror.Anchors.Add(new FanBezierAnchor(1f, -1f, 1f, -1f, 1f, -1f));
                }
                return mirror;
            }
        }

        /// <summary>
        /// Returns a wings default fan curve
        /// </summary>
        public static FanCurve Wings
        {
            get
            {
                if (wings == null)
                {
                    wings = new FanCurve();
                    // The curve holds 1 up to 0.33, 0 between 0.33 and 0.67, and -1 after that.
                    // Its vertical steps are built from pairs of anchors at the same X, as in
                    // Mirror.
                    wings.Anchors.Add(new FanBezierAnchor(0f, 1f, 0f, 1f, 0f, 1f));
                    wings.Anchors.Add(new FanBezierAnchor(0.33f, 1f, 0.33f, 1f, 0.33f, 1f));
                    wings.Anchors.Add(new FanBezierAnchor(0.33f, 0f, 0.33f, 0f, 0.33f, 0f));
                    wings.Anchors.Add(new FanBezierAnchor(0.67f, 0f, 0.66f, 0f, 0.66f, 0f));
                    wings.Anchors.Add(new FanBezierAnchor(0.67f, -1f, 0.66f, -1f, 0.66f, -1f));
                    wings.Anchors.Add(new FanBezierAnchor(1f, -1f, 1f, -1f, 1f, -1f));
                }
                return wings;
            }
        }

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
