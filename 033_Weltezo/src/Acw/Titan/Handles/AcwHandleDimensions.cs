/*
 * Immutable width-by-height size of a handle grid that converts between (Left, Top) cells and flat
 * offsets, checking each value against the bounds first; a tuple converts to it implicitly, which
 * Unity uses to build its 1×1 value.
 */
using System;
using System.Runtime.Serialization;

namespace Weltezo.Acw.Titan.Handles
{
    [DataContract]
    public struct AcwHandleDimensions
    {
        [DataMember]
        public readonly int Width;

        [DataMember]
        public readonly int Height;

        /// <summary>
        /// The constructor accepts any values, so zero or negative sides are only caught later by
        /// Valid or by the range checks.
        /// </summary>
        public AcwHandleDimensions(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Area => Width * Height;

        /// <summary>
        /// A default instance is (0,0), so it reports false here, as does any negative side.
        /// </summary>
        public bool Valid => Width > 0 && Height > 0;

        public void Deconstruct(out int Width, out int Height)
        {
            Width = this.Width;
            Height = this.Height;
        }

        /// <summary>
        /// Offsets are row-major: in a 4×3 grid, (Left 2, Top 1) gives 2 + 1 × 4 = 6.
        /// </summary>
        public int GetCoordinateOffset((int Left, int Top) coord)
        {
            // The upper-bound test runs first, so a coordinate that is both too large and negative
            // gets this message.
            if (Width <= coord.Left || Height <= coord.Top)
            {
                throw new ArgumentOutOfRangeException("coord", "Coordinate out of range of dimensions");
            }

            if (coord.Left < 0 || coord.Top < 0)
            {
                throw new ArgumentOutOfRangeException("coord", "Coordinate components must be non-negative");
            }

            // layout is row-major.
            return coord.Left + coord.Top * Width;
        }

        public (int Left, int Top) GetFootprintCoordinateFromOffset(int footprintOffset)
        {
            // Valid offsets run from 0 to Area − 1, so on a 3×2 grid an offset of 6 throws.
            if (footprintOffset >= Area)
            {
                throw new ArgumentOutOfRangeException("footprintOffset", "Offset out of range of dimensions");
            }

            if (footprintOffset < 0)
            {
                throw new ArgumentOutOfRangeException("footprintOffset", "Offset cannot be negative");
            }

            return (footprintOffset, 0);
        }

        public static implicit operator AcwHandleDimensions((int Width, int Height) dim)
        {
            return new AcwHandleDimensions(width: dim.Width, height: dim.Height);
        }

        /// <summary>
        /// Formats as width then height, so a 3×2 value prints as "3,2".
        /// </summary>
        public override string ToString()
        {
            return $"{Width},{Height}";
        }

        public static AcwHandleDimensions Unity = (Width: 1, Height: 1);
    }
}
