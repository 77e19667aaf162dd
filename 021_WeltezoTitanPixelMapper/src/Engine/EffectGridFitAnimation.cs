/*
 * Snaps an element's X and Y to the centres of a grid with GridInfo.Columns columns and
 * GridInfo.Rows rows, using transforms appended to the element's position properties. GridFit uses
 * no clock. A source property change only invalidates X and Y so that the transforms run again
 * with the new grid counts.
 */
using System;
using Weltezo.General.Utilities;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Menus;

namespace Weltezo.Titan.PixelMapper.Engine
{
    internal class EffectGridFitAnimation : EffectElementAnimation
    {
        public EffectGridFitAnimation()
        {
            // The lambdas read GridInfo on every call, so the source must be GridFitAnimationInfo
            // whenever X or Y is evaluated.
            xTransform = (s, m) => Snap(m, GridInfo.Columns);
            yTransform = (s, m) => Snap(m, GridInfo.Rows);
        }

        public override void BindTimer(EffectTimer masterClock)
        {
            // No timer or range effects in GridFit
        }

        protected override void TransferClockProperties()
        {
            // No timer or range effects in GridFit
        }

        public override void BindElement(EffectElement element)
        {
            base.BindElement(element);
            Element.XProperty.Transforms.Add(xTransform);
            Element.YProperty.Transforms.Add(yTransform);
        }

        private AnimateableMenuProperty<double>.GetValueHandler xTransform, yTransform;

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }

        protected override void OnSourcePropertyChanged(ActionParameterChangedEventArgs e)
        {
            base.OnSourcePropertyChanged(e);
            if (Element != null)
            {
                Element.XProperty.Invalidate();
                Element.YProperty.Invalidate();
            }
        }

        public new GridFitAnimationInfo GridInfo
        {
            get
            {
                return Source as GridFitAnimationInfo;
            }
        }

        /// <summary>
        /// Moves the value to the centre of the cell it falls in. Example: value 0.3 with 4
        /// divisions gives half 0.125, then (0.425 × 4) = 1.7 rounds to 2, and 2 / 4 − 0.125 gives
        /// 0.375, the centre of cell [0.25, 0.5). Math.Round uses round-half-to-even on ties. Zero
        /// divisions return the value unchanged instead of dividing by zero.
        /// </summary>
        private static double Snap(double value, double divisions)
        {
            if (divisions == 0d)
            {
                return value;
            }
            double half = 1d / (divisions * 2d);
            return Math.Round((value + half) * divisions) / divisions - half;
        }
    }
}
