/*
 * Holds a cyan, magenta and yellow triple as three freely settable doubles with no range checks,
 * and converts it onward by way of RGB. The HSI conversion first builds the RGB value, then passes
 * the given HSI argument on to RGB's own conversion.
 */
namespace Weltezo.General.Utilities.Colour {
    public struct CMY {
        private double cyan;
        private double magenta;
        private double yellow;

        public CMY(double cyan, double magenta, double yellow) {
            this.cyan = cyan;
            this.magenta = magenta;
            this.yellow = yellow;
        }

        public double Cyan {
            get {
                return this.cyan;
            }

            set {
                this.cyan = value;
            }
        }

        public double Magenta {
            get {
                return this.magenta;
            }

            set {
                this.magenta = value;
            }
        }

        public double Yellow {
            get {
                return this.yellow;
            }

            set {
                this.yellow = value;
            }
        }

        public HSI ToHSI(HSI source) {
            return this.ToRGB().ToHSI(source);
        }

        /// <summary>
        /// Each channel is one minus its CMY partner, so (0.2, 0, 1) gives red 0.8, green 1 and
        /// blue 0.
        /// </summary>
        public RGB ToRGB() {
            return new RGB {
                Red = 1 - this.Cyan,
                Green = 1 - this.Magenta,
                Blue = 1 - this.Yellow,
            };
        }
    }
}
