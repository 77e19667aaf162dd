using Weltezo.General.Utilities.Numerics;

namespace Weltezo.General.Utilities.Colour.SpaceTransforms
{
    /// <summary>
    /// Not sure what this is really. When you run sRGB's matrix through the xyY gamut it seems to cancel out something
    /// and produce a uniform RGB space with a white point of 500000 Illuminant C. Whatever.
    /// Basically it's a gamma 1 llinear rep of xyY. Naming it sRGB doesn't really seem appropriate or accurate.
    /// </summary>
    internal class ROMMRGBLinear : LinearSpaceTransform
    {
        /// <summary>
        /// Both matrices are stored, and the inverse is entered by hand. Editing one means editing
        /// the other so they remain inverses.
        /// </summary>
        protected override Matrix3x3_D ForwardTransform { get { return rommTransform; } }

        protected override Matrix3x3_D ReverseTransform { get { return rommInverseTransform; } }

        /// <summary>
        /// The third row uses only Z, so blue = 2.376·Z. The inverse's 0.42087 is 1/2.376.
        /// </summary>
        static readonly Matrix3x3_D rommTransform = new Matrix3x3_D()
        {
            {  1.1819817, -0.2244696, -0.0448854 },
            { -0.5769479,  1.5977521,  0.0217549 },
            {  0,          0,          2.3760282 },
        };

        static readonly Matrix3x3_D rommInverseTransform = new Matrix3x3_D()
        {
            { 0.9083265, 0.1276116,  0.0159907 },
            { 0.3279965, 0.6719598,  4.37e-05 },
            { 0,         0,          0.4208704 },
        };
    }
}
