using System;
using System.Windows;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Controls
{
	/// <summary>
	/// A mutliconverted to convert whether this control is selected and whether its stretched and its display 
	/// style into a display width. 
	/// </summary>
	public class ControlWidthConverter : IMultiValueConverter 
	{
		#region IMultiValueConverter Members

		/// <summary>
		/// Expects values as [selected, stretch, display style]. Unset entries fall back to false,
		/// false and Levels. A value of the wrong type, or fewer than three values, throws and ends
		/// in a 0 width.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Convert whether we are selected and the display mode into a grid length on a fader. 
			try 
			{
				bool selected = ( values[0] != DependencyProperty.UnsetValue && (bool) values[0] );
				bool stretch = ( values[1] != DependencyProperty.UnsetValue && (bool) values[1] );
				ControlDisplayStyles displayStyle = values[2] != DependencyProperty.UnsetValue ? (ControlDisplayStyles) values[2] : ControlDisplayStyles.Levels;

				if ( selected )
				{
					// A selected fader in Levels style that is not stretched gets a fixed 15
					// pixels. Any other selected case takes one star of the remaining space.
					if ( displayStyle == ControlDisplayStyles.Levels && !stretch )
					{
						return new GridLength( 15, GridUnitType.Pixel );
					}

					return new GridLength( 1, GridUnitType.Star ); 
				}

				return new GridLength( 0, GridUnitType.Pixel ); 
			}
			catch( Exception ) 
			{
				// Return a 0 width on fiailure. 
				return new GridLength( 0, GridUnitType.Pixel ); 
			}
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
