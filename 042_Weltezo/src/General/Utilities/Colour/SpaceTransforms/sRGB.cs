using System;

namespace Weltezo.General.Utilities.Colour.SpaceTransforms
{
    /// <summary>
    /// sRGB. Or companded sRGB.
    /// </summary>
    internal class sRGB : sRGBLinear
    {
        private const double discontinuity = 0.0031308;
        /// <summary>
        /// The inverse threshold sits in companded space: 12.92 × 0.0031308 ≈ 0.04045, so the two
        /// pieces meet at the same point.
        /// </summary>
        private const double inverseDiscontinuity = 0.04045;
        private const double linearFactorHi = 1.055;
        private const double linearFactorLo = 12.92;
        private const double inverseGamma = 2.4;
        /// <summary>
        /// The exponent is 1/2.4 ≈ 0.4167.
        /// </summary>
        private const double gamma = 1 / inverseGamma;
        private const double offset = -0.055;

        /// <summary>
        /// Convert a linear color double triplet to its companded sRGB equivalent.
        /// </summary>
        /// <param name="chromaticity"></param>
        /// <returns></returns>
        public override RGB To(CIE1931_XYZ chromaticity)
        {
            // The matrix step runs first and companding second; From undoes them in the reverse
            // order.
            RGB linear = base.To(chromaticity);
            return linear.TransformComponents(x =>
            {
                // Because offset is negative, this computes 1.055·x^(1/2.4) − 0.055. An input of
                // 0.5 gives ≈ 0.735, and 1 gives 1.
                return x > discontinuity ? offset + linearFactorHi * Math.Pow(x, gamma) : linearFactorLo * x;
            });
        
        }

        /// <summary>
        /// Convert a companded sRGB color double triplet to its linear equivalent.
        /// </summary>
        /// <param name="triple"></param>
        /// <returns></returns>
        public override CIE1931_XYZ From(RGB triple)
        {
            return base.From(triple.TransformComponents(x =>
            {
                // This computes ((x + 0.055) / 1.055)^2.4, the inverse of the forward curve.
                return x > inverseDiscontinuity ? Math.Pow((x - offset) / linearFactorHi, inverseGamma) : x / linearFactorLo;
            }));
        }
    }
}
