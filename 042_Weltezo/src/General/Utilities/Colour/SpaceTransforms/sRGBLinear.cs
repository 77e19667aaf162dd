/*
 * Fixed matrices for a linear sRGB transform: LinearSpaceTransform multiplies normalised XYZ by
 * the forward one in To and RGB by the reverse one in From, and sRGB adds companding on top.
 */
using Weltezo.General.Utilities.Numerics;

namespace Weltezo.General.Utilities.Colour.SpaceTransforms
{
    internal class sRGBLinear : LinearSpaceTransform
    {
        protected override Matrix3x3_D ForwardTransform { get { return srgbTransform; } }

        protected override Matrix3x3_D ReverseTransform { get { return srgbInverseTransform; } }

        static readonly Matrix3x3_D srgbTransform = new Matrix3x3_D()
        {
            { 3.2406, -1.5372, -0.4986 },
            { -0.9689, 1.8758, 0.0415 },
            { 0.0557, -0.204, 1.057 }
        };

        /// <summary>
        /// Given as a table instead of the base default, which inverts the forward matrix on every
        /// access.
        /// </summary>
        static readonly Matrix3x3_D srgbInverseTransform = new Matrix3x3_D()
        {
            { 0.4124, 0.3576, 0.1805 },
            { 0.2126, 0.7152, 0.0722 },
            { 0.0193, 0.1192, 0.9504 }
        };
    }
}
