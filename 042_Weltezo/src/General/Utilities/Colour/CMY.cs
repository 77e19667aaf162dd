/*
 * Holds a mutable cyan, magenta and yellow triple, each channel being the complement of its RGB
 * counterpart; conversion to HSI goes through RGB.
 */
namespace Weltezo.General.Utilities.Colour {

    internal struct CMY {
        private double cyan;
        private double magenta;
        private double yellow;

        public CMY(double cyan, double magenta, double yellow) {
            this.cyan = cyan;
            this.magenta = magenta;
            this.yellow = yellow;
        }

        public double Cyan {
            get { return cyan; }
            set { cyan = value; }
        }

        public double Magenta {
            get { return magenta; }
            set { magenta = value; }
        }

        public double Yellow {
            get { return yellow; }
            set { yellow = value; }
        }

        /// <summary>
        /// The source HSI seeds the result, so for black or grey colours, where RGB.ToHSI stops
        /// early, the source's hue and saturation stay in the output.
        /// </summary>
        public HSI ToHSI(HSI source) {
            return ToRGB().ToHSI(source);
        }

        /// <summary>
        /// Each channel is one minus its ink; for example, cyan 0.2 gives red 0.8.
        /// </summary>
        public RGB ToRGB() {
            return new RGB() { Red = 1 - Cyan, Green = 1 - Magenta, Blue = 1 - Yellow };
        }
    }
}
