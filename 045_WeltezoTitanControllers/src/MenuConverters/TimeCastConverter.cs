/*
 * Produces an AcwTimeSpan: ints and floats are taken as seconds, so 90 and 1.5f map to
 * FromSeconds(90) and FromSeconds(1.5), while text goes through AcwTimeSpan.TryParse.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers.MenuConverters
{
	public class TimeCastConverter : MenuPropertyConverter<AcwTimeSpan>
	{
		public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			return value;
		}

		public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			if (value is AcwTimeSpan)
			{
				return value;
			}
			if (value is int)
			{
				var intValue = (int)value;
				return AcwTimeSpan.FromSeconds(intValue);
			}
			if (value is float)
			{
				var floatValue = (float)value;
				return AcwTimeSpan.FromSeconds(floatValue);
			}
			AcwTimeSpan time;
			if (value is string && AcwTimeSpan.TryParse((string)value, out time))
			{
				return time;
			}
			// Text that fails TryParse, and any other type such as double, is returned unchanged
			// instead of throwing.
			return value;
		}
	}
}
