/*
 * Approximates an RGB colour for a set Kelvin temperature using piecewise power and logarithm
 * curves over hundreds of kelvin. Each channel is clamped to the range 0 to 1, and HSI is reached
 * through that RGB result.
 */
using System;
namespace Weltezo.General.Utilities.Colour {
    public class ColourTemperature {
        public ColourTemperature() {
        }

        public ColourTemperature(double temperatureKelvin) {
            this.Kelvin = temperatureKelvin;
        }

        public double Kelvin {
            get;set;
        }

        public HSI ToHSI(HSI source) {
            return this.ToRGB().ToHSI(source);
        }

        public RGB ToRGB() {
            RGB colour = new RGB();
            // The temperature is clamped to 1000–40000 K and then divided by 100, so 500 K is read
            // as 10 and 6500 K as 65.
            double temperature = Math.Max(Math.Min(this.Kelvin, 40000.0f), 1000.0f) / 100;
            // At exactly 66, red and blue are both 1 while green still takes the logarithmic
            // branch.
            if(temperature <= 66) {
                colour.Red = 1.0f;
            } else {
                double redSource = temperature - 60;
                redSource = 1.2929361686 * Math.Pow(redSource, -0.1332047592);
                colour.Red = Math.Max(Math.Min(redSource, 1.0), 0.0f);
            }
            if(temperature <= 66) {
                double greenSource = temperature;
                greenSource = 0.3900815787 * Math.Log(greenSource) - 0.6318414437;
                colour.Green = Math.Max(Math.Min(greenSource, 1.0), 0.0f);
            }else {
                double greenSource = temperature - 60;
                greenSource = 1.1298908608 * Math.Pow(greenSource, -0.0755148492);
                colour.Green = Math.Max(Math.Min(greenSource, 1.0), 0.0f);
            }
            if(temperature >= 66) {
                colour.Blue = 1.0f;
            } else if (temperature <= 19) {
                colour.Blue = 0;
            } else {
                // Worked at 65: red is 1, green is 0.3901 × ln 65 − 0.6318 ≈ 0.997, and blue is
                // 0.5432 × ln 55 − 1.1963 ≈ 0.981.
                double blueSource = temperature - 10;
                blueSource = 0.5432067891 * Math.Log(blueSource) - 1.19625408914;
                colour.Blue = Math.Max(Math.Min(blueSource, 1.0), 0.0f);
            }
            return colour;
        }

    }
}
