/*
 * Holds a mutable hue, saturation and intensity colour, with hue in degrees and saturation and
 * intensity as fractions. It can also act as a marker for the special hue, saturation or intensity
 * channels of ColourModel. The == operator rounds before comparing. Conversions go to RGB through
 * a six-sector hexcone formula, and to a subtractive counterpart by turning the hue half way
 * round.
 */
namespace Weltezo.General.Utilities.Colour {
    using System;

    public struct HSI {
        private double hue;
        private double saturation;
        private double intensity;
        private bool subtractive;
        private SpecialComponents componentType;

        private static readonly HSI empty = new HSI();
        private static readonly HSI hueComponent = new HSI(SpecialComponents.Hue);
        private static readonly HSI saturationComponent = new HSI(SpecialComponents.Satururation);
        private static readonly HSI intensityComponent = new HSI(SpecialComponents.Intensity);

        /// <summary>
        /// Colour is 0, so a default HSI, including Empty, is an ordinary colour.
        /// </summary>
        public enum SpecialComponents {
            Colour = 0,
            Hue,
            Satururation,
            Intensity,
        }

        public HSI(double hueValue, double saturationValue, double intensityValue) {
            hue = hueValue;
            saturation = saturationValue;
            intensity = intensityValue;
            subtractive = false;
            componentType = SpecialComponents.Colour;
        }

        /// <summary>
        /// Copies only hue, saturation and intensity; the copy is always an additive Colour,
        /// whatever the source's Subtractive flag and ComponentType.
        /// </summary>
        public HSI(HSI hsi) {
            hue = hsi.Hue;
            saturation = hsi.Saturation;
            intensity = hsi.Intensity;
            subtractive = false;
            componentType = SpecialComponents.Colour;
        }

        /// <summary>
        /// Marker instances for the special components have hue, saturation and intensity all zero.
        /// </summary>
        private HSI(SpecialComponents type) {
            hue = 0;
            saturation = 0;
            intensity = 0;
            subtractive = false;
            componentType = type;
        }

        /// <summary>
        /// If either side is a special component, only the types are compared. Otherwise hue is
        /// compared at 2 decimal places and saturation and intensity at 4, so hues 120.004 and
        /// 120.001 are equal.
        /// </summary>
        public static bool operator ==(HSI a, HSI b) {
            if(a.ComponentType != SpecialComponents.Colour || b.ComponentType != SpecialComponents.Colour) {
                return a.ComponentType == b.ComponentType;
            }

            return Math.Round(a.Hue, 2) == Math.Round(b.Hue, 2) && Math.Round(a.Saturation, 4) == Math.Round(b.Saturation, 4) && Math.Round(a.Intensity, 4) == Math.Round(b.Intensity, 4);
        }

        public static bool operator !=(HSI a, HSI b) {
            return !(a == b);
        }

        /// <summary>
        /// Equals and GetHashCode keep the default field-by-field struct behaviour, without the
        /// rounding that == applies.
        /// </summary>
        public override bool Equals(object obj) {
            return base.Equals(obj);
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        public double Hue {
            get { return hue; }
            set { if(hue != value) { hue = value; } }
        }

        public double Saturation {
            get { return saturation; }
            set { if(saturation != value) { saturation = value; } }
        }

        public double Intensity {
            get { return intensity; }
            set { if(intensity != value) { intensity = value; } }
        }

        public bool Subtractive {
            get { return subtractive; }
            set { subtractive = value; }
        }

        public SpecialComponents ComponentType {
            get { return componentType; }
            set { componentType = value; }
        }

        /// <summary>
        /// Leaves Subtractive and ComponentType untouched.
        /// </summary>
        public void FromHSI(HSI colour) {
            Hue = colour.Hue;
            Saturation = colour.Saturation;
            Intensity = colour.Intensity;
        }

        /// <summary>
        /// v is the intensity, s = v·saturation is the spread between the strongest and weakest
        /// channel, and m = v − s is the weakest. The hue's sector decides which channel gets v,
        /// which gets m and which is interpolated. Hue 30, saturation 1 and intensity 1 give red 1,
        /// green 0.5 and blue 0. Channels pass through float, so they carry single precision.
        /// </summary>
        public RGB ToRGB() {
            RGB rgb = new RGB();

            if(Hue > 0.0 && Saturation > 0.0) {
                rgb.Red = rgb.Green = rgb.Blue = (float)Intensity;
            }

            double v = Intensity;
            {
                double s = v * Saturation;
                { 
                    double m = v - s;
                    {
                        double h = Hue;

                        // A hue above 300 or up to 60 makes red the strongest channel; hue 330
                        // gives blue m + 0.5s.
                        if((Hue > 300) || (Hue <= 60)) {
                            rgb.Red = (float)v;

                            if(Hue > 300) {
                                rgb.Green = (float)m;
                                h = (h - 360) / 60;
                                rgb.Blue = (float)((h * s - m) * -1);
                            } else {
                                rgb.Blue = (float)m;
                                h = h / 60;
                                rgb.Green = (float)(h * s + m);
                            }
                        } else if((Hue > 60) && (Hue < 180)) {
                            rgb.Green = (float)v;

                            if(Hue < 120) {
                                rgb.Blue = (float)m;
                                h = ((h / 60) - 2) * s;
                                rgb.Red = (float)(m - h);
                            } else {
                                rgb.Red = (float)m;
                                h = ((h / 60) - 2) * s;
                                rgb.Blue = (float)(m + h);
                            }
                        } else {
                            rgb.Blue = (float)v;

                            if(Hue < 240) {
                                rgb.Red = (float)m;
                                h = ((h / 60) - 4) * s;
                                rgb.Green = (float)(m - h);
                            } else {
                                rgb.Green = (float)m;
                                h = ((h / 60) - 4) * s;
                                rgb.Red = (float)(m + h);
                            }
                        }

                        return rgb;
                    }
                }
            }
        }

        public CMY ToCMY() {
            return ToRGB().ToCMY();
        }

        /// <summary>
        /// Turns the hue 180 degrees modulo 360 and flags the result as subtractive, so 300 becomes
        /// 120; ColourModel inverts the output level of such components.
        /// </summary>
        public HSI ToSubtractive() {
            return new HSI(this) {
                Hue = (Hue + 180) % 360,
                Subtractive = true
            };
        }

        public override string ToString() {
            return string.Format("HSI({0},{1}%,{2}%)", Math.Round(Hue, 2), Math.Round(Saturation * 100, 2), Math.Round(Intensity * 100, 2));
        }

        public static HSI Empty
        {
            get { return empty; }
        }

        /// <summary>
        /// Tests only the three values, so special-component markers, whose values are all zero,
        /// also count as empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return this.hue == 0 && this.saturation == 0 && this.intensity == 0; }
        }

        public static HSI HueComponent
        {
            get { return hueComponent; }
        }

        public static HSI SaturationComponent
        {
            get { return saturationComponent; }
        }

        public static HSI IntensityComponent
        {
            get { return intensityComponent; }
        }
    }
}
