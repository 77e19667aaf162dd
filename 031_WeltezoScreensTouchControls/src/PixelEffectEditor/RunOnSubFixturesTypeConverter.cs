/*
 * Maps the three run-on-sub-fixtures modes to the integers 0, 1 and 2 for a binding, and back
 * again. Unknown inputs become -1 one way and `kOff` the other way.
 */
using Weltezo.Acw.Titan;
using System;
using System.Windows;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
	internal class RunOnSubFixturesTypeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType,
							  object parameter, System.Globalization.CultureInfo culture)
		{
			// The value must be the enum. Any other type makes the cast throw.
			switch ((AcwRunShapeOnSubFixtures)value)
			{
				case AcwRunShapeOnSubFixtures.kOff : 
					return 0; 
				case AcwRunShapeOnSubFixtures.kOnGrouped: 
					return 1; 
				case AcwRunShapeOnSubFixtures.kOnLinear : 
					return 2; 
			}

			// Any mode outside the three listed returns -1.
			return -1;
		}

		public object ConvertBack(object value, Type targetType, object parameter,
		System.Globalization.CultureInfo culture)
		{
			// Unboxing requires a boxed int. Any other integer returns `kOff`, so 5 gives `kOff`.
			switch ((int)value)
			{
				case 0:
					return AcwRunShapeOnSubFixtures.kOff;
				case 1:
					return AcwRunShapeOnSubFixtures.kOnGrouped;
				case 2:
					return AcwRunShapeOnSubFixtures.kOnLinear;
			}

			return AcwRunShapeOnSubFixtures.kOff;
		}
	}
}
