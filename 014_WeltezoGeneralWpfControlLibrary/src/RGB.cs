/*
 * Stores a colour as three double channels meant to lie between 0 and 1. It converts to and from a
 * WPF Color by scaling by 255 and to CMY by taking complements. Its HSI conversion is a hue,
 * saturation and value style calculation whose intensity is the largest channel.
 */
using System.Windows.Media;

namespace Weltezo.General.WpfControlLibrary
{
	public class RGB
   {
      private double red;
      private double green;
      private double blue;

      public RGB()
      {
         this.red = 0;
         this.green = 0;
         this.blue = 0;
      }

      public double Red
      {
         get { return red; }
         set { red = value; }
      }
      public double Green
      {
         get { return green; }
         set { green = value; }
      }
      public double Blue
      {
         get { return blue; }
         set { blue = value; }
      }

      /// <summary>
      /// Convert.ToByte rounds to the nearest byte with ties to even and throws OverflowException
      /// for a channel outside 0 to 1; a channel of 0.5 gives 127.5, which becomes 128.
      /// </summary>
      public Color ToColour()
      {
         return Color.FromArgb(255, System.Convert.ToByte(this.Red * 255.0), System.Convert.ToByte(this.Green * 255.0), System.Convert.ToByte(this.Blue * 255.0));
      }

      public static RGB FromColour(Color colour)
      {
         return new RGB { Red = System.Convert.ToDouble(colour.R) / 255.0, Green = System.Convert.ToDouble(colour.G) / 255.0, Blue = System.Convert.ToDouble(colour.B) / 255.0 };
      }
      public HSI ToHSI(HSI source)
      {
         HSI hsi = source == (HSI)null ? new HSI() : new HSI(source);
         // max receives the smallest channel and min the largest, so delta is the largest channel
         // minus the smallest.
         double max = System.Math.Min(this.Red, System.Math.Min(this.Green, this.Blue));
         double min = System.Math.Max(this.Red, System.Math.Max(this.Green, this.Blue));
         double delta = min - max;
         hsi.Intensity = min;
         // Black returns early, and the other components are not assigned here; when delta is
         // zero, hue is not assigned either, so these keep what the new HSI was constructed with.
         if (hsi.Intensity == 0) {
            return hsi;
         }
         if (delta == 0) {
            hsi.Saturation = 0;
         }
         else {
            double h = delta / min;
            hsi.Saturation = h;
            if (this.Red == min) {
               h = (this.Green - this.Blue) / delta;
            }
            else if (this.Green == min) {
               h = 2 + (this.Blue - this.Red) / delta;
            }
            else {
               h = 4 + (this.Red - this.Green) / delta;
            }
            // Example: (1, 0.5, 0) gives intensity 1, saturation (1 - 0) / 1 = 1, red as the
            // largest channel, and h = (0.5 - 0) / 1 = 0.5, which times 60 is a hue of 30;
            // negative results wrap into 0 to 360 and exactly 360 becomes 0.
            h *= (60.0);
            if (h < 0) {
               h += 360.0;
            }
            if (h == 360.0) {
               h = 0;
            }
            hsi.Hue = h;
         }
         return hsi;
      }
      public CMY ToCMY()
      {
         return new CMY { Cyan = 1 - this.Red, Magenta = 1 - this.Green, Yellow = 1 - this.Blue };
      }
   }
}
