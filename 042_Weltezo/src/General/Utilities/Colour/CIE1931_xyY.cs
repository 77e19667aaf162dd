/*
 * Holds an immutable CIE xyY colour point: a chromaticity pair (x, y) plus a luminance Y, compared
 * by exact value. CIE1931_XYZ has a constructor that turns this point into tristimulus values.
 */
namespace Weltezo.General.Utilities.Colour {
    using System;

    public struct CIE1931_xyY : IEquatable<CIE1931_xyY> {
        public CIE1931_xyY((double x, double y) chromaticity, double luminance)
            : this() {
            Chromaticity = chromaticity;
            Luminance = luminance;
        }

        public (double X, double Y) Chromaticity {
            get;
            private set;
        }

        public double Luminance {
            get;
            private set;
        }

        public static CIE1931_xyY Empty {
            get {
                return empty;
            }
        }

        #region IEquatable Implementation

        /// <summary>
        /// All three numbers must match exactly; unlike HSI's ==, no rounding is applied.
        /// </summary>
        public bool Equals(CIE1931_xyY other) {
            var chromaOther = other.Chromaticity;
            var chroma = this.Chromaticity;

            return chromaOther.X == chroma.X && chromaOther.Y == chroma.Y && other.Luminance == this.Luminance;
        }

        public override bool Equals(object obj) {
            if(obj is CIE1931_xyY) {
                return ((CIE1931_xyY)obj).Equals(this);
            }

            return false;
        }
        
        public override int GetHashCode() {
            return Chromaticity.GetHashCode() + Luminance.GetHashCode();
        }

        #endregion

        /// <summary>
        /// The doubled braces print as literal braces, so a point prints like "{ (0.3, 0.3), 1 }",
        /// with the tuple's own formatting inside.
        /// </summary>
        public override string ToString() {
            return string.Format("{{ {0}, {1} }}", Chromaticity, Luminance);
        }

        #region Operator Overrides

        /// <summary>
        /// Delegates to Equals, so == and != share the same exact comparison.
        /// </summary>
        public static bool operator ==(CIE1931_xyY a, CIE1931_xyY b) {
            return a.Equals(b);
        }

        public static bool operator !=(CIE1931_xyY a, CIE1931_xyY b) {
            return !a.Equals(b);
        }

        #endregion
        
        private static readonly CIE1931_xyY empty = new CIE1931_xyY((0.0, 0.0), 0.0);
    }
}
