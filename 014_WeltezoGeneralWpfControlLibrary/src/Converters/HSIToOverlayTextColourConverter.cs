/*
 * Picks black or white overlay text for a colour given in hue, saturation and intensity form, as a
 * one-way binding converter. The object-based Convert casts its input to HSI and hands it to the
 * typed overload. ConvertBack always throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Weltezo.General.Utilities.Colour;

namespace Weltezo.General.WpfControlLibrary.Converters
{
	[ValueConversion(sourceType: typeof(HSI), targetType: typeof(SolidColorBrush))]
	public class HSIToOverlayTextColourConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return this.Convert((HSI)value);
		}

		public System.Windows.Media.SolidColorBrush Convert(HSI hsi)
		{
			// White is chosen for dim colours (Intensity below 0.75) or for saturated colours
			// (Saturation above 0.65) with Hue strictly between 210 and 275. For example,
			// intensity 0.9, saturation 0.8 and hue 240 gives white, while hue 180 gives black.
			return new System.Windows.Media.SolidColorBrush
				{
					Color
						= hsi.Intensity < 0.75
							|| (hsi.Saturation > 0.65
								&& hsi.Hue > 210.0f
								&& hsi.Hue < 275.0f)
								? Colors.White
								: Colors.Black
				};
		}

		public object ConvertBack(object value, Type targetTYpe, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
