/*
 * Holds a colour as hue, saturation and intensity and converts it to other forms through RGB.
 * ToRGB does the per-sector maths, and ToCMY, ToColour, hashing and equality all build on its
 * result, while FromColor goes the other way through RGB. Equality is judged on the resulting
 * Color, so two HSI values with different fields that map to the same Color compare equal.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Weltezo.General.WpfControlLibrary
{
    public class HSI
    {
        private double hue;
        private double saturation;
        private double intensity;


        public HSI()
        {
        }

        public HSI(double hueValue, double saturationValue, double intensityValue)
        {
            hue = hueValue;
            saturation = saturationValue;
            intensity = intensityValue;
        }

        /// <summary>
        /// Copies the three values through the properties; a null source throws because it is
        /// dereferenced.
        /// </summary>
        public HSI(HSI hsi)
        {
            this.Hue = hsi.Hue;
            this.Saturation = hsi.Saturation;
            this.Intensity = hsi.Intensity;
        }

        public double Hue
        {
            get
            {
                return hue;
            }
            set
            {
                hue = value;
            }
        }

        public double Saturation
        {
            get
            {
                return saturation;
            }
            set
            {
                saturation = value;
            }
        }

        public double Intensity
        {
            get
            {
                return intensity;
            }
            set
            {
                intensity = value;
            }
        }

        /// <summary>
        /// Builds 30 fully saturated colours at full intensity: the loop gives hues 0, 12, 24 up to
        /// 336, and hue 0 is added again so the last entry repeats the first.
        /// </summary>
        static public IList<Color> CreateSpectrum()
        {
            List<Color> spectrum = new List<Color>(8);

            for (int i = 0; i < 29; ++i)
            {
                spectrum.Add(new HSI((double)i * 12,1,1).ToRGB().ToColour());
            }
            
            spectrum.Add(new HSI(0, 1, 1).ToRGB().ToColour());

            return spectrum;
        }

        public RGB ToRGB()
        {
            RGB rgb = new RGB();

            if (Hue > 0 && Saturation > 0)
            {
                rgb.Green = rgb.Red = rgb.Blue = (float)Intensity;
            }

            double  
                I = Intensity, 
                S = I * Saturation, 
                M = I - S,
                H = Hue;

            // Red is largest from just above 300 through 60 degrees; with I = 1 and Saturation =
            // 1, hue 30 gives green 0.5, and hue 330 gives H = -0.5 and so blue 0.5.
            if (Hue > 300 || Hue <= 60)
            {
                rgb.Red = (float)I;
                if (Hue > 300)
                {
                    rgb.Green = (float)M;
                    H = (H - 360) / 60;
                    rgb.Blue = (float)((H * S - M) * -1);
                }
                else
                {
                    rgb.Blue = (float)M;
                    H /= 60;
                    rgb.Green = (float)((H * S) + M);
                }
            }
            else if (Hue > 60 && Hue < 180)
            {
                // Green is largest between 60 and 180; H is the signed distance from 120 degrees
                // in sectors, times S, so hue 90 gives red M + 0.5·S and hue 150 gives blue M +
                // 0.5·S.
                rgb.Green = (float)I;
                if (Hue < 120)
                {
                    rgb.Blue = (float)M;
                    H = (H / 60 - 2) * S;
                    rgb.Red = (float)(M - H);
                }
                else
                {
                    rgb.Red = (float)M;
                    H = (H / 60 - 2) * S;
                    rgb.Blue = (float)(M + H);
                }
            }
            else
            {
                // Hues from 180 through 300 land here with blue largest, measured from 240
                // degrees; hue 210 gives green M + 0.5·S and hue 270 gives red M + 0.5·S.
                rgb.Blue = (float)I;
                if (Hue < 240)
                {
                    rgb.Red = (float)M;
                    H = (H / 60 - 4) * S;
                    rgb.Green = (float)(M - H);
                }
                else
                {
                    rgb.Green = (float)M;
                    H = (H / 60 - 4) * S;
                    rgb.Red = (float)(M + H);
                }
            }

            return rgb;
        }
        public CMY ToCMY()
        {
            return this.ToRGB().ToCMY();
        }

        public Color ToColour()
        {
            return ToRGB().ToColour();
        }

        /// <summary>
        /// Hashes the converted Color so that values Equals treats as equal hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return ToColour().GetHashCode();
        }

        /// <summary>
        /// Arguments that are not HSI fall back to object equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            HSI hsi = obj as HSI;
            if (hsi != null)
                return ToColour().Equals(hsi.ToColour());
            else
                return base.Equals(obj);
        }
        /// <summary>
        /// The same reference, including both null, is equal; exactly one null is unequal;
        /// otherwise Equals decides.
        /// </summary>
        public static bool operator == (HSI a, HSI b)
        {
            if (Object.ReferenceEquals(a, b))
            {
                return true;
            }
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }
            return a.Equals(b);
        }

        public static bool operator !=(HSI a, HSI b)
        {
            return !(a == b);
        }

        internal static HSI FromColor(Color color)
        {
            return RGB.FromColour(color).ToHSI(null);
        }
    }
}
