/*
 * Bridges the colour utilities to System.Drawing and WPF colours: it tests drawing colours for
 * pure black or white and turns 0–1 RGB channels into opaque 8-bit colours.
 */
namespace Weltezo.General.Utilities.Colour {
  using System;

  internal static class ColorExtensions {
    /// <summary>
    /// Checks only R, G and B; alpha plays no part in the test.
    /// </summary>
    public static bool IsWhite(this System.Drawing.Color colour) {
      return colour.R == 255 && colour.G == 255 && colour.B == 255;
    }

    public static bool IsBlack(this System.Drawing.Color colour) {
      return colour.R == 0 && colour.G == 0 && colour.B == 0;
    }

    /// <summary>
    /// Each channel is scaled by 255 and rounded with Math.Round's default round-to-even rule, so
    /// 0.5 becomes 127.5 and then 128. Alpha is always 255.
    /// </summary>
    public static System.Drawing.Color ToSystemColor(this RGB value) {
      return System.Drawing.Color.FromArgb(255, (int)Math.Round(value.Red * 255, 0), (int)Math.Round(value.Green * 255, 0), (int)Math.Round(value.Blue * 255, 0));
    }

    public static System.Windows.Media.Color ToWpfColor(this RGB value) {
      return System.Windows.Media.Color.FromArgb(255, (byte)Math.Round(value.Red * 255, 0), (byte)Math.Round(value.Green * 255, 0), (byte)Math.Round(value.Blue * 255, 0));
    }
  }
}
