using System;
namespace Weltezo.General.Utilities.Colour {
    public static class ColorExtensions {
        /// <summary>
        /// Determine whether a System.Drawing.Color is pure white.
        /// </summary>
        /// <param name="colour">System Colour to test.</param>
        /// <returns>True if all colour components are at full value.</returns>
        public static bool IsWhite(this System.Drawing.Color colour) {
            return colour.R == 255 && colour.G == 255 && colour.B == 255;
        }

        /// <summary>
        /// Determine whether a System.Drawing.Color is pure black.
        /// </summary>
        /// <param name="colour">System Colour to test.</param>
        /// <returns>True if all colour components are zero.</returns>
        public static bool IsBlack(this System.Drawing.Color colour) {
            return colour.R == 0 && colour.G == 0 && colour.B == 0;
        }

        /// <summary>
        /// Convert RGB colour to System.Drawing.Color.
        /// </summary>
        /// <returns>RGB colour expressed as a System.Drawing.Color structure.</returns>
        public static System.Drawing.Color ToSystemColor(this RGB value) {
            // Components are assumed on 0..1; Color.FromArgb throws ArgumentException if a rounded
            // value falls outside 0..255.
            return System.Drawing.Color.FromArgb(255, (int)Math.Round(value.Red * 255, 0), (int)Math.Round(value.Green * 255, 0), (int)Math.Round(value.Blue * 255, 0));
        }

        /// <summary>
        /// Convert RGB colour to a System.Windows.Media.Color structure.
        /// </summary>
        /// <returns>RGB colour expressed as a System.Windows.Media.Color structure.</returns>
        public static System.Windows.Media.Color ToWpfColor(this RGB value) {
            // The byte cast does not clamp: out-of-range components wrap or are undefined instead
            // of saturating, unlike ToSystemColor which throws.
            return System.Windows.Media.Color.FromArgb(255, (byte)(Math.Round(value.Red * 255)), (byte)(Math.Round(value.Green * 255)), (byte)(Math.Round(value.Blue * 255)));
        }
    }
}
