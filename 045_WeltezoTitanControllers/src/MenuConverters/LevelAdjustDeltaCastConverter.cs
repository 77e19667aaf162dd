/*
 * Uses the same dispatch as the absolute converter but produces LevelAdjust.Delta values, each
 * created with true as its second argument; LevelAdjust inputs pass through and unknown types are
 * returned unchanged.
 */
using System;
using System.Globalization;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Converters;
using Weltezo.Menus.Maths;

namespace Weltezo.Titan.Controllers.MenuConverters
{
	public class LevelAdjustDeltaCastConverter : MenuPropertyConverter<LevelAdjust>
	{
		public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			return value;
		}

		public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			if (value is LevelAdjust)
			{
				return value;
			}
			else if (value is Int32)
			{
				var intValue = value as Int32?;
				if (!intValue.HasValue)
				{
					return null;
				}
				else
				{
					return LevelAdjust.Delta(intValue.Value, true);
				}
			}
			else if (value is float)
			{
				var floatValue = value as float?;
				if (!floatValue.HasValue)
				{
					return null;
				}
				else
				{
					return LevelAdjust.Delta(floatValue.Value, true);
				}
			}
			else if (value is string)
			{
                // Text is parsed as a float with the invariant culture, so "-0.25" gives a delta
                // of -0.25 regardless of locale; unparsable text throws FormatException rather
                // than falling through.
                return LevelAdjust.Delta(float.Parse((string)value, CultureInfo.InvariantCulture), true);
			}
			return value;
		}
	}
}
