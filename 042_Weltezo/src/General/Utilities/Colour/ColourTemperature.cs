using System;
using System.Linq;

namespace Weltezo.General.Utilities.Colour
{
    internal class ColourTemperature
    {
        /// <summary>
        /// Create a new ColourTemperature. It can then be set with <see cref="Kelvin"/>.
        /// </summary>
        public ColourTemperature() { }

        /// <summary>
        /// Create a new ColourTemperature with specified <see cref="Kelvin"/>.
        /// </summary>
        /// <param name="temperatureKelvin">The temperature in Kelvin to use.</param>
        public ColourTemperature(double temperatureKelvin)
        {
            Kelvin = temperatureKelvin;
        }

        /// <summary>
        /// The temperature of this ColourTemperature.
        /// </summary>
        public double Kelvin { get; set; }

        /// <summary>
        /// Algorithm approximating the perceptual colour becuse of this temperature.
        /// </summary>
        /// <returns>An HSI colour that approximates the temperature set in <see cref="Kelvin"/>.</returns>
        public HSI ToHSI(HSI source)
        {
            return this.ToRGB().ToHSI(source);
        }

        /// <summary>
        /// Algorithm approximating the perceptual colour because of this temperature.
        /// </summary>
        /// <returns>A RGB colour that approximates the temperature set in <see cref="Kelvin"/>.</returns>
        public RGB ToRGB()
        {
            RGB retval;
            retval = new RGB();    
            
            // Kelvin is clamped to 1000–40000 and then divided by 100, so temp runs from 10 to
            // 400. For example, 6500 K gives 65.
            double temp = Math.Max(Math.Min(Kelvin, 40000), 1000) / 100;

            // At or below 6600 K, red is saturated. Above it, red falls along a power curve: at
            // 10000 K, 1.2929 × 40^-0.1332 ≈ 0.79.
            if (temp <= 66)
            {
                retval.Red = 1;
            }
            else
            {
                double red = temp - 60;

                red = 1.2929361686 * Math.Pow(red, -0.1332047592);

                // The curves can overshoot the 0–1 range near the branch edges, so every channel
                // is clamped.
                retval.Red = Math.Max(Math.Min(red, 1), 0);
            }

            if (temp <= 66)
            {
                double green = temp;

                // This log curve slightly exceeds 1 at the boundary (temp 66 gives about 1.003),
                // so the clamp below is needed.
                green = 0.3900815787 * Math.Log(green) - 0.6318414437;

                retval.Green = Math.Max(Math.Min(green, 1), 0);
            }
            else
            {
                double green = temp - 60;

                green = 1.1298908608 * Math.Pow(green, -0.0755148492);

                retval.Green = Math.Max(Math.Min(green, 1), 0);
            }

            // At exactly temp 66 (6600 K), both red and blue are set to 1. At or below 1900 K,
            // blue is 0.
            if (temp >= 66)
            {
                retval.Blue = 1;
            }
            else if (temp <= 19)
            {
                retval.Blue = 0;
            }
            else
            {
                double blue = temp - 10;

                // Just above the cut-off, blue starts near zero: temp 20 gives 0.5432 × ln 10 −
                // 1.1963 ≈ 0.05.
                blue = 0.5432067891 * Math.Log(blue) - 1.19625408914;

                retval.Blue = Math.Max(Math.Min(blue, 1), 0);
            }

            return retval;
        }
    }
}
