/*
 * Converts menu input to an int: ints pass through, float and double are rounded by
 * Convert.ToInt32, text is parsed with the invariant culture, and other values are returned
 * unchanged.
 */
using System;
using System.Globalization;
using Weltezo.Menus;
using Weltezo.Menus.Converters;
using Weltezo.Menus.Maths;

namespace Weltezo.Titan.Controllers.MenuConverters
{
	public class IntegerCastConverter : MenuPropertyConverter<int>
	{
		public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			return value;
		}

		public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			if (value is int)
			{
				return value;
			}
			else if (value is float)
			{
				// Convert.ToInt32 rounds halves to even, so 2.5f gives 2 and 3.5f gives 4, and it
				// throws OverflowException outside the int range.
				return System.Convert.ToInt32(value);
			}
			else if (value is double)
			{
				return System.Convert.ToInt32(value);
			}
			else if (value != null && typeof(int).IsAssignableFrom(value.GetType()))
			{
				return System.Convert.ToInt32(value);
			}
			else if (value is string)
			{
				return int.Parse((string)value, CultureInfo.InvariantCulture);
			}
			return value;
		}
	}
}
