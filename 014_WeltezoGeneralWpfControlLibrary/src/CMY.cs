/*
 * Holds a colour as cyan, magenta and yellow amounts, the complements of red, green and blue.
 * Converting to RGB subtracts each amount from 1, and conversion to HSI goes through RGB.
 */
namespace Weltezo.General.WpfControlLibrary
{
	public class CMY
   {
      private double cyan;
      public double Cyan
      {
         get { return cyan; }
         set { cyan = value; }
      }

      private double magenta;
      public double Magenta
      {
         get { return magenta; }
         set { magenta = value; }
      }

      private double yellow;
      public double Yellow
      {
         get { return yellow; }
         set { yellow = value; }
      }

      public HSI ToHSI(HSI source)
      {
         return this.ToRGB().ToHSI(source);
      }
      public RGB ToRGB()
      {
         return new RGB { Red = 1 - this.Cyan, Green = 1 - this.Magenta, Blue = 1 - this.Yellow };
      }
   }
}
