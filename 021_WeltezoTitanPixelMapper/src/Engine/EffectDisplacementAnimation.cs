/*
 * Shifts an effect element's position by a polar offset: a distance and an angle taken from the
 * source info, each widened by its own per-element random factor drawn from the master clock. The
 * offset is added by transforms appended to the element's X and Y properties, so the element's own
 * values stay unchanged. SetDisplacement recomputes the offset and invalidates X and Y when the
 * timer is bound, when an element is bound and when a source property changes.
 */
using System;
using Weltezo.General.Utilities;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Menus;

namespace Weltezo.Titan.PixelMapper.Engine
{
    internal class EffectDisplacementAnimation : EffectElementAnimation
    {
        public EffectDisplacementAnimation()
        {
            // The lambdas read OffsetX and OffsetY on each call, so later SetDisplacement results
            // take effect without registering the transforms again.
            xTransform = (s, m) => m + OffsetX;
            yTransform = (s, m) => m + OffsetY;
        }

        private double angleRandomFactor;

        private double distanceRandomFactor;

        public override void BindTimer(EffectTimer masterClock)
        {
            if (masterClock != null)
            {
                // With no bound element, source id 0 is used. The two factors are keyed by
                // different RandomnessUse values, so angle and distance vary separately. A null
                // clock leaves both factors as they were, which is 0 before any binding.
                angleRandomFactor = masterClock.RandomPositiveNegativeFactor(RandomnessUse.DisplacementAngle, Element?.Source.Id ?? 0);
                distanceRandomFactor = masterClock.RandomPositiveNegativeFactor(RandomnessUse.DisplacementDistance, Element?.Source.Id ?? 0);
                SetDisplacement();
            }
        }

        protected override void TransferClockProperties()
        {
            // No clock properties for displacement
        }

        public override void BindElement(EffectElement element)
        {
            base.BindElement(element);
            Element.XProperty.Transforms.Add(xTransform);
            Element.YProperty.Transforms.Add(yTransform);
            SetDisplacement();
        }

        private AnimateableMenuProperty<double>.GetValueHandler xTransform, yTransform;

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }

        protected override void OnSourcePropertyChanged(ActionParameterChangedEventArgs e)
        {
            base.OnSourcePropertyChanged(e);
            SetDisplacement();
        }

        public new DisplacementAnimationInfo DisplacementInfo
        {
            get
            {
                return Source as DisplacementAnimationInfo;
            }
        }

        protected void SetDisplacement()
        {
            if (Element != null && DisplacementInfo != null)
            {
                // The random part scales with half the base distance. Example: Distance 10,
                // DistanceRandom 1 and factor 0.5 give 10 + 1 × 0.5 × 10 × 0.5 = 12.5.
                double distance = DisplacementInfo.Distance + DisplacementInfo.DistanceRandom * distanceRandomFactor *
                    DisplacementInfo.Distance * .5d;

                // The -90 shifts the angle so that 0 degrees with no randomness gives radians of
                // -π/2, so OffsetX is 0 and OffsetY is -distance.
                double radians = NumericExtensions.DegreesToRadians(DisplacementInfo.Angle + DisplacementInfo.AngleRandom * 180d * angleRandomFactor - 90d);

                OffsetX = distance * Math.Cos(radians);
                OffsetY = distance * Math.Sin(radians);
                Element.XProperty.Invalidate();
                Element.YProperty.Invalidate();
            }
        }
    }
}
