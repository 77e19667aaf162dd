using System;
using Weltezo.General.Utilities.Numerics;

namespace Weltezo.General.Utilities.Colour.SpaceTransforms
{
    /// <summary>
    /// Parent to any space transform that is based on a matrix.
    /// Implements the forward and reverse transform appropriately. It's really simple.
    /// </summary>
    internal abstract class LinearSpaceTransform : ISpaceTransform
    {
        /// <summary>
        /// This will calculate a transform from xyY to RGGB (or whatever) space for CIE1931 xy and self
        /// stimulated Y.
        /// </summary>
        /// <param name="chromaticity">An input xy chromaticity of the space as a vector.</param>
        /// <returns>The output RGB colour as a vector of X, Y, and Z.</returns>
        public virtual RGB To(CIE1931_XYZ chromaticity)
        {
            // The input must be normalised first. Filter.CalculateColour clamps and normalises
            // before calling this.
            if (!chromaticity.Normalised)
            {
                throw new ArgumentException("Chromaticity must be normalised to perform a LinearSpaceTransform", nameof(chromaticity));
            }
            // The matrix multiplies the X, Y, Z column vector, giving one output channel per
            // matrix row.
            return new RGB(this.ForwardTransform * chromaticity.ToVector());
        }

        /// <summary>
        /// Convert a linear 3-component input to (linear) xyY space.
        /// </summary>
        /// <param name="triple">The input RGB vector.</param>
        /// <returns>A vector of xyY.</returns>
        public virtual CIE1931_XYZ From(RGB triple)
        {
            // There is no normalisation check on this side. ReverseTransform is read on every
            // call, and the default inverts the matrix each time unless a subclass supplies a
            // stored inverse.
            return new CIE1931_XYZ(this.ReverseTransform * triple.ToVector());
        }

        /// <summary>
        /// Retrieve the dynamic/non-static member for this forward transform.
        /// </summary>
        protected abstract Matrix3x3_D ForwardTransform {get;}

        /// <summary>
        /// Calculate the reverse transform. By default it just grabs <see cref="ForwardTransform"/> and inverts it.
        /// </summary>
        protected virtual Matrix3x3_D ReverseTransform { get { return ForwardTransform.GetInverse(); } }
    }
}
