/*
 * Builds an absolute LevelAdjust from an int, float or number string; an existing LevelAdjust
 * passes through and any other value is returned unchanged.
 */
using System;
using System.Globalization;
using Weltezo.Menus;
using Weltezo.Menus.Converters;
using Weltezo.Menus.Maths;

namespace Weltezo.Titan.Controllers.MenuConverters
{
	public class LevelAdjustAbsoluteCastConverter : MenuPropertyConverter<LevelAdjust>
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
					return LevelAdjust.Absolute(intValue.Value);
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
					return LevelAdjust.Absolute(floatValue.Value);
				}
			}
			else if (value is string)
			{
				// The invariant culture makes "0.5" read as 0.5 on every machine, while a comma
				// counts as a group separator, so "0,5" reads as 5; non-numeric text throws
				// FormatException.
				return LevelAdjust.Absolute(float.Parse((string)value, CultureInfo.InvariantCulture));
			}
			return value;
		}
	}
}
