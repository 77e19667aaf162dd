/*
 * Converts colours between CIE XYZ and RGB spaces. LinearSpaceTransform multiplies by a 3×3
 * matrix: the forward matrix maps normalised XYZ to RGB, and the reverse matrix maps RGB back. The
 * reverse defaults to the inverse of the forward matrix but is overridden with stored tables. sRGB
 * builds on sRGBLinear: To gamma-encodes the linear result, and From decodes first and then
 * applies the linear reverse.
 */
using System;
using Weltezo.General.Utilities.Numerics;
namespace Weltezo.General.Utilities.Colour.SpaceTransforms {
    public class sRGB : sRGBLinear {
        /// <summary>
        /// The encode threshold applies on the linear side and the decode threshold on the encoded
        /// side; 0.0031308 × 12.92 ≈ 0.04045, so the two pieces meet.
        /// </summary>
        private const double discontinuity = 0.0031308,
                             inverseDiscontinuity = 0.04045,
                             linearFactorHi = 1.055,
                             linearFactorLo = 12.92,
                             inverseGamma = 2.4,
                             gamma = 1.0 / 2.4,
                             offset = -0.055;


        public override RGB To(CIE1931_XYZ chromaticity) {
            // This function is a composition of a linear transform followed by a gamma encoding
            RGB sourceRGB = base.To(chromaticity);
            // Worked: linear 0.5 encodes as 1.055 × 0.5^(1/2.4) − 0.055 ≈ 0.735, while 0.002 falls
            // below the threshold and gives 12.92 × 0.002 ≈ 0.0258.
            return sourceRGB.TransformComponents(x => {
                // Piecewise function simulating out gamma/tone curve
                return (x > discontinuity) ? (offset + linearFactorHi * Math.Pow(x, gamma)) : (linearFactorLo * x);
            });
        }

        public override CIE1931_XYZ From(RGB triple) {
            // This function is a composition of a gamma encoding followed by a linear transform
            RGB sourceRGB = triple.TransformComponents(x => {
                // Inverse piecewise function simulating out gamma/tone curve
                return (x > inverseDiscontinuity) ? Math.Pow((x - offset) / linearFactorHi, inverseGamma) : (x / linearFactorLo);
            });
            return base.From(sourceRGB);
        }
    }

    public abstract class LinearSpaceTransform : ISpaceTransform {
        protected abstract Matrix3x3_D ForwardTransform {
            get;
        }

        public virtual RGB To(CIE1931_XYZ chromaticity) {
            // Only the forward direction demands normalised input and throws ArgumentException
            // otherwise; From takes any RGB.
            if(!chromaticity.Normalised) {
                throw new ArgumentException("Chromaticity must be normalised to perform a LinearSpaceTransform", nameof(chromaticity));
            }
            return new RGB(this.ForwardTransform * chromaticity.ToVector());
        }

        public virtual CIE1931_XYZ From(RGB triple) {
            return new CIE1931_XYZ(this.ReverseTransform * triple.ToVector());
        }

        /// <summary>
        /// Without an override, the inverse is recomputed on every access; both shown subclasses
        /// return stored tables instead.
        /// </summary>
        protected virtual Matrix3x3_D ReverseTransform {
            get {
                return this.ForwardTransform.GetInverse();
            }
        }
    }

    public class ROMMRGBLinear : LinearSpaceTransform {
        private static readonly Matrix3x3_D rommTransform = new Matrix3x3_D {
         { 1.1819817, -0.2244696, -0.0448854 },
         { -0.5769479, 1.5977521, 0.0217549 },
         { 0.0000000, 0.0000000, 2.3760282 }
        };

        protected override Matrix3x3_D ForwardTransform {
            get {
                return ROMMRGBLinear.rommTransform;
            }
        }

        private static readonly Matrix3x3_D rommInverseTransform = new Matrix3x3_D {
            { 0.9083265, 0.1276116, 0.0159907 },
            { 0.3279965, 0.6719598, 0.0000437 },
            { 0.0000000, 0.0000000, 0.4208704 }
        };

        protected override Matrix3x3_D ReverseTransform {
            get {
                return ROMMRGBLinear.rommInverseTransform;
            }
        }
    }

    public class sRGBLinear : LinearSpaceTransform {
        private static readonly Matrix3x3_D srgbTransform = new Matrix3x3_D {
         { 3.2406, -1.5372, -0.4986 },
         { -0.9689,  1.8758, 0.0415 },
         { 0.0557, -0.2040, 1.0570 }
        };

        protected override Matrix3x3_D ForwardTransform {
            get {
                return sRGBLinear.srgbTransform;
            }
        }

        /// <summary>
        /// The stored tables are given to four decimals, so converting from XYZ to RGB and back
        /// matches the input only approximately.
        /// </summary>
        private static readonly Matrix3x3_D srgbInverseTransform = new Matrix3x3_D {
            { 0.4124, 0.3576, 0.1805 },
            { 0.2126, 0.7152, 0.0722 },
            { 0.0193, 0.1192, 0.9504 } };

        protected override Matrix3x3_D ReverseTransform {
            get {
                return sRGBLinear.srgbInverseTransform;
            }
        }
    }
}
