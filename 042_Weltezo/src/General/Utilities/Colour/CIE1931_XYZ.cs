/*
 * Holds an immutable CIE 1931 XYZ tristimulus value. It can be built from a vector, from another
 * XYZ value or from an xyY colour point, and it offers clamping, max-component normalisation and
 * exact component equality. The public constructors always produce an unnormalised value. Only the
 * private constructor, reached through Clamp and Normalise, can set the Normalised flag.
 */
namespace Weltezo.General.Utilities.Colour {
    using System;
    using Weltezo.General.Utilities.Numerics;

    public struct CIE1931_XYZ : IEquatable<CIE1931_XYZ> {
        public CIE1931_XYZ(double X, double Y, double Z)
            : this(X, Y, Z, false) { }

        private CIE1931_XYZ(double X, double Y, double Z, bool normalised)
            : this() {
            this.Tristim_X = X;
            this.Tristim_Y = Y;
            this.Tristim_Z = Z;
            this.Normalised = normalised;
        }

        public CIE1931_XYZ(Vector3_D tristimulusTriple)
            : this(tristimulusTriple.X, tristimulusTriple.Y, tristimulusTriple.Z) { }

        public CIE1931_XYZ(CIE1931_XYZ colour)
            : this(colour.Tristim_X, colour.Tristim_Y, colour.Tristim_Z) { }

        /// <summary>
        /// Derives X = x·Y/y and Z = (1−x−y)·Y/y from chromaticity (x, y) and luminance Y. For x
        /// 0.3127, y 0.329 and Y 1 this gives X ≈ 0.9505 and Z ≈ 1.0891. A y of zero makes the
        /// divisions infinite or NaN, which Normalise then rejects.
        /// </summary>
        public CIE1931_XYZ(CIE1931_xyY colourPoint)
            : this(
                  (colourPoint.Chromaticity.Item1 * (colourPoint.Luminance / colourPoint.Chromaticity.Item2)),
                  colourPoint.Luminance,
                  ((1 - colourPoint.Chromaticity.Item1 - colourPoint.Chromaticity.Item2) * (colourPoint.Luminance / colourPoint.Chromaticity.Item2))
            ) { }

        public double Tristim_X
        {
            get;
            private set;
        }

        public double Tristim_Y
        {
            get;
            private set;
        }

        public double Tristim_Z
        {
            get;
            private set;
        }

        public bool Normalised
        {
            get;
            private set;
        }

        /// <summary>
        /// Applies the Clamp extension with bounds 1 and 0 to each component and carries the
        /// Normalised flag over unchanged.
        /// </summary>
        public CIE1931_XYZ Clamp() {
            return new CIE1931_XYZ(this.Tristim_X.Clamp(1, 0), this.Tristim_Y.Clamp(1, 0), this.Tristim_Z.Clamp(1, 0), this.Normalised);
        }

        /// <summary>
        /// Scales the triple so its largest component becomes 1; for example (2, 4, 1) becomes
        /// (0.5, 1, 0.25). An already normalised value is returned as it is. A negative, infinite
        /// or NaN component, or an all-zero triple, throws InvalidOperationException.
        /// </summary>
        public CIE1931_XYZ Normalise() {
            if(this.Normalised) {
                return this;
            }

            Func<double, bool> isNull = val => { return double.IsInfinity(val) || double.IsNaN(val) || val < 0; };

            if(isNull(this.Tristim_X) || isNull(this.Tristim_Y) || isNull(this.Tristim_Z)) {
                throw new InvalidOperationException("XYZ triple contains non-normalisable component");
            }

            double divisor = Math.Max(Math.Max(this.Tristim_X, this.Tristim_Y), this.Tristim_Z);

            if(divisor == 0) {
                throw new InvalidOperationException("Cannot normalise the null point");
            }

            return new CIE1931_XYZ((this.Tristim_X / divisor), (this.Tristim_Y / divisor), (this.Tristim_Z / divisor), true);
        }

        public Vector3_D ToVector() {
            return new Vector3_D(this.Tristim_X, this.Tristim_Y, this.Tristim_Z);
        }

        public static CIE1931_XYZ Empty
        {
            get { return empty; }
        }

		#region IEquatable Implementation

		
		public bool Equals(CIE1931_XYZ other) {
			return this == other;
		}

		
		public override bool Equals(object other) {
			return other is CIE1931_XYZ && (CIE1931_XYZ)other == this;
		}

		
		/// <summary>
		/// Compares the three components exactly and ignores the Normalised flag, so a normalised
		/// and an unnormalised value with the same numbers are equal.
		/// </summary>
		public static bool operator ==(CIE1931_XYZ a, CIE1931_XYZ b) {
			return a.Tristim_X == b.Tristim_X && a.Tristim_Y == b.Tristim_Y && a.Tristim_Z == b.Tristim_Z;
		}

		
		public static bool operator !=(CIE1931_XYZ a, CIE1931_XYZ b) {
			return a.Tristim_X != b.Tristim_X || a.Tristim_Y != b.Tristim_Y || a.Tristim_Z != b.Tristim_Z;
		}

		
		public override int GetHashCode() {
			return Tristim_X.GetHashCode() + Tristim_Y.GetHashCode() + Tristim_Z.GetHashCode();
		}

		#endregion

		#region Private Properties

		
		private static readonly CIE1931_XYZ empty = new CIE1931_XYZ(0, 0, 0);

		#endregion

    }
}
