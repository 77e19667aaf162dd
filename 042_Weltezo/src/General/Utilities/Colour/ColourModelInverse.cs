/*
 * Recovers the HSI colour that a given set of component levels produces, the reverse of
 * ColourModel. Levels are written through the indexer, and each write resets Target to Empty.
 * Reading Target recomputes it whenever it equals Empty. Every component needs a level before
 * Target is read, because CalculateOutput looks up modelInput for each one.
 */
namespace Weltezo.General.Utilities.Colour {
    using System.Collections.Generic;
    using System.Drawing;

    internal class ColourModelInverse<TKey> : ColourModel<TKey> {
        private Dictionary<TKey, double> modelInput = new Dictionary<TKey, double>();
        private HSI target = HSI.Empty;

        public ColourModelInverse() { }

        /// <summary>
        /// The comparison with Empty uses HSI's rounded ==, so a black result at hue 0 is also
        /// recomputed on every read.
        /// </summary>
        public override HSI Target
        {
            get
            {
                if(target == HSI.Empty) {
                    CalculateOutput();
                }
                return target;
            }
            set { target = value; }
        }

        protected override void Invalidate() {
            Target = HSI.Empty;
        }

        /// <summary>
        /// Each colour component adds a point at its hue with radius level × saturation. The hue
        /// and saturation special components together add one point built from their own levels.
        /// The summed point is scaled by a whiteness factor and turned back into hue and
        /// saturation. Intensity is the total level, capped at 1.
        /// </summary>
        public override void CalculateOutput() {
            double totalHueAngle = 0.0, totalHueSaturation = 0.0;
            double totalValue = 0.0;

            double totalValueMax = 0.0;
            double weightedTargetValue = 0.0;

            double hueValue = -1;
            double hueSaturationValue = -1;

            foreach(var colour in colourComponent) {
                double specialValue = 0.0;

                // hueValue and hueSaturationValue start at −1, so this branch adds a point only
                // once both special levels have been read.
                if(colour.Value == HSI.HueComponent || colour.Value == HSI.SaturationComponent) {
                    if(colour.Value == HSI.HueComponent) {
                        hueValue = modelInput[colour.Key];
                    }
                    if(colour.Value == HSI.SaturationComponent) {
                        hueSaturationValue = modelInput[colour.Key];
                    }

                    if(hueValue < 0 || hueSaturationValue < 0) {
                        continue;
                    }

                    var colourValue = 1.0;

                    var pos = HSIToPoint((hueValue * 360).DegreesToRadians(), hueSaturationValue);
                    totalHueAngle += pos.X;
                    totalHueSaturation += pos.Y;

                    totalValueMax += specialValue;
                    weightedTargetValue += specialValue * colourValue;
                    totalValue += colourValue;
                } else {
                    var colourValue = modelInput[colour.Key];
                    var pos = HSIToPoint(colour.Value.Hue.DegreesToRadians(), colourValue * colour.Value.Saturation);
                    totalHueAngle += pos.X;
                    totalHueSaturation += pos.Y;

                    specialValue = 1.0 - colour.Value.Saturation;
                    totalValueMax += specialValue;
                    weightedTargetValue += specialValue * colourValue;
                    totalValue += colourValue;
                }
            }

            // Example: red (hue 0, saturation 1) at level 1 plus a white at 0.5 gives point (0,
            // 1), with an unlit whiteness of 1 − 0.5 = 0.5. The factor is therefore 0.5, giving
            // saturation 0.5 and intensity min(1.5, 1) = 1. With OverSaturate, the factor is 1
            // minus the level-weighted mean whiteness, here 1 − 0.5/1.5 = 2/3.
            if(totalValue == 0) {
                weightedTargetValue = 0;
            } else if(OverSaturate) {
                weightedTargetValue = 1 - (weightedTargetValue / totalValue);
            } else {
                weightedTargetValue = 1 - (totalValueMax - weightedTargetValue);
            }

            weightedTargetValue = System.Math.Max(weightedTargetValue, 0);

            totalHueAngle *= weightedTargetValue;
            totalHueSaturation *= weightedTargetValue;

            Target = PointToHSI(new PointF((float)totalHueAngle, (float)totalHueSaturation), System.Math.Min(totalValue, 1.0));
        }

        /// <summary>
        /// Hides the base read-only indexer; setting a level invalidates the computed target.
        /// </summary>
        public double this[TKey key]
        {
            set
            {
                modelInput[key] = value;
                Invalidate();
            }
        }
    }
}
