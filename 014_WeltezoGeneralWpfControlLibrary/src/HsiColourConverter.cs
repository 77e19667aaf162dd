/*
 * Turns a bound HSI value into a WPF Color that shows only its hue and saturation, by converting a
 * new HSI built from it with intensity forced to 1.0; a null or non-HSI value yields opaque white.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Weltezo.General.WpfControlLibrary
{
	class HsiColourConverter
      : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         HSI hsi = null;
         if (value != null) {
            hsi = value as HSI;
         }
         if (value == null || hsi == (HSI)null) {
            return Color.FromArgb(255, 255, 255, 255);
         }
         return (new HSI(hsi) { Intensity = 1.0 }).ToColour();
      }
      public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         throw new NotImplementedException();
      }
   }
}
