/*
 * Holds mutable red, green and blue channels as doubles. It converts to HSI with the max/min
 * hexcone method and to CMY by complement, and offers rounding, clamping, per-channel transforms
 * and a weighted perceived luminance.
 */
namespace Weltezo.General.Utilities.Colour {
    using System;
    using Weltezo.General.Utilities.Numerics;

    public struct RGB {
        private double red;
        private double green;
        private double blue;

        public RGB(double red, double green, double blue) : this() {
            this.red = red;
            this.green = green;
            this.blue = blue;
        }

        public RGB(Vector3_D triple) :this() {
            this.red = triple.X;
            this.green = triple.Y;
            this.blue = triple.Z;
        }

        public double Red {
            get { return red; }
            set { red = value; }
        }

        public double Green {
            get { return green; }
            set { green = value; }
        }

        public double Blue {
            get { return blue; }
            set { blue = value; }
        }

        public Vector3_D ToVector() {
            return new Vector3_D(red, green, blue);
        }

        /// <summary>
        /// Starts from an all-zero HSI, so black gives hue 0 and saturation 0.
        /// </summary>
        public HSI ToHSI() {
            HSI target = new HSI();
            ToHSI(ref target);
            return target;
        }

        /// <summary>
        /// Seeds the result with the source's values, which survive wherever ToHSI returns early.
        /// </summary>
        public HSI ToHSI(HSI source) {
            HSI target = new HSI(source);
            ToHSI(ref target);
            return target;
        }

        /// <summary>
        /// Intensity is the largest channel and saturation is (max − min)/max. Black stops after
        /// intensity, and grey stops after setting saturation to 0, keeping whatever hue the target
        /// already had. Hue comes from the sector of the largest channel: (1, 0.5, 0) gives 30, and
        /// (1, 0, 0.5) gives −30, which wraps to 330.
        /// </summary>
        public void ToHSI(ref HSI target) {
            double min = Math.Min(Red, Math.Min(Green, Blue));
            double max = Math.Max(Red, Math.Max(Green, Blue));
            double delta = max - min;

            target.Intensity = max;
            if(target.Intensity == 0)
                return;

            if(delta == 0) {
                target.Saturation = 0;
                return;
            }

            double s = delta / max;
            target.Saturation = s;

            double h;
            if(Red == max)
                h = (Green - Blue) / delta;
            else if(Green == max)
                h = 2 + (Blue - Red) / delta;
            else
                h = 4 + (Red - Green) / delta;

            h *= 60;

            // Keeps the hue in the range from 0 up to, but not including, 360.
            if(h < 0)
                h += 360;

            if(h == 360)
                h = 0;

            target.Hue = h;
        }

        public CMY ToCMY() {
            return new CMY() { Cyan = 1 - Red, Magenta = 1 - Green, Yellow = 1 - Blue };
        }

        public static RGB Round(RGB colour, int decimalPlaces) {
            return new RGB(Math.Round(colour.Red, decimalPlaces), Math.Round(colour.Green, decimalPlaces), Math.Round(colour.Blue, decimalPlaces));
        }

        /// <summary>
        /// Applies the Clamp extension with bounds 1 and 0 to each channel.
        /// </summary>
        public static RGB Clamp(RGB colour) {
            return new RGB(colour.Red.Clamp(1, 0), colour.Green.Clamp(1, 0), colour.Blue.Clamp(1, 0));
        }

        public RGB TransformComponents(Func<double, double> transform) {
            return new RGB(transform(Red), transform(Green), transform(Blue));
        }

        /// <summary>
        /// Compares channels exactly; anything that is not an RGB falls through to the default
        /// struct Equals.
        /// </summary>
        public override bool Equals(object obj) {
            if(obj is RGB) {
                var other = (RGB)obj;
                return Red == other.Red && Green == other.Green && Blue == other.Blue;
            }

            return base.Equals(obj);
        }

        public override int GetHashCode() {
            return ((((Red.GetHashCode() << 5) + Red.GetHashCode()) ^ Blue.GetHashCode()) << 5) + Blue.GetHashCode() ^ Green.GetHashCode();
        }

        public override string ToString() {
            return string.Format("{0},{1},{2}", Red, Green, Blue);
        }

        public static RGB Empty
        {
            get { return empty; }
        }

        /// <summary>
        /// True only when all three channels are exactly zero.
        /// </summary>
        public bool IsEmpty
        {
            get { return Equals(RGB.Empty); }
        }

        private static readonly RGB empty = new RGB();

        /// <summary>
        /// Takes the square root of the weighted sum of squared channels; white gives 1 and pure
        /// green about 0.766.
        /// </summary>
        public double GetPerceivedLuminance() {
            return Math.Sqrt(0.299 * Red * Red + 0.587 * Green * Green + 0.114 * Blue * Blue);
        }
    }
}
