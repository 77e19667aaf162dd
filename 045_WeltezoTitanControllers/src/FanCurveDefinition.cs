/*
 * Holds a named fan curve and a derived Curve. Changing MidPoint to a new value rebuilds Curve
 * from copies of FanCurve's anchors, shifted along X. Curve is not recomputed when FanCurve itself
 * is replaced, and a direct write to Curve lasts until the next MidPoint change.
 */
using Weltezo.Acw.Titan.Fixtures;
using System.Collections.Generic;

namespace Weltezo.Titan.Controllers
{
    public class FanCurveDefinition
    {
        private string id;
        public string Id
        {
            get { return id; }
            set { id = value; }
        }
        private string displayName;
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        /// <summary>
        /// Both curves start Flat and the midpoint starts at 0.5, so Curve matches FanCurve until
        /// MidPoint first changes.
        /// </summary>
        private FanCurve fanCurve = FanCurve.Flat;
        private FanCurve curve = FanCurve.Flat;
        private float midPoint = 0.5f;

        public FanCurveDefinition(string id, string displayName)
        {
            this.id = id;
            this.displayName = displayName;
        }
        
        public FanCurve FanCurve
        {
            get { return fanCurve; }
            set { fanCurve = value; }
        }
        public FanCurve Curve
        {
            get { return curve; }
            set { curve = value; }
        }

        public float MidPoint
        {
            get { return midPoint; }
            set
            {
                // Setting the current value again skips the rebuild, so assigning 0.5 on a new
                // instance leaves Curve Flat.
                if (midPoint != value)
                {
                    midPoint = value;
                    MoveMidPoint(midPoint);
                }
            }
        }

        /// <summary>
        /// The new midpoint is subtracted from each anchor X, so 0.3 moves an anchor at 0.5 to 0.2.
        /// The anchors are copied, so FanCurve keeps its own.
        /// </summary>
        private void MoveMidPoint(float translation)
        {
            List <FanBezierAnchor>  fanAchors = FanCurve.FromArray(FanCurve.ToArray()).Anchors;

            foreach (FanBezierAnchor anchor in fanAchors)
            {
                anchor.FirstControl.X -= translation;
                anchor.Position.X -= translation;
                anchor.SecondControl.X -= translation;
            }

            Curve = new FanCurve { Anchors = fanAchors };
        }
    }

}
