/*
 * Formats the remaining link offset for display, given a LinkValue and an optional progress value.
 * It returns an empty string when no link value is set. Otherwise it returns the offset scaled by
 * one minus the progress, to one decimal place, with '%' appended for percentage offsets.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Weltezo.Acw.Titan;

namespace Weltezo.Screens.Touch.Controls
{
	internal class LinkRemainingConverter:
		IMultiValueConverter
	{
		public object Convert(Object[] values,
			Type targetType,
			Object parameter,
			System.Globalization.CultureInfo culture)
		{
			if (values.Length != 2)
			{
				throw new ArgumentOutOfRangeException(nameof(values), "Must provide 2 operands");
			}

			if (values[0] == DependencyProperty.UnsetValue)
			{
				return "";
			}

			LinkValue linkValue = (LinkValue)values[0];
			// A null char interpolates as nothing, so non-percentage offsets have no suffix.
			char? unit = linkValue.ValueType == AcwLinkOffsetType.Percentage?'%':(char?)null;
			float value = linkValue.Offset;
			if (values[1] != DependencyProperty.UnsetValue)
			{
				// Progress must be a double. For example, offset 50 as a percentage with progress
				// 0.25 gives 37.5 and the text "37.5%".
				var progress = (double) values[1];
				value *= (float) (1 - progress);
			}

			return $"{value:f1}{unit}";
		}

		public Object[] ConvertBack(Object value,
			Type[] targetTypes,
			Object parameter,
			System.Globalization.CultureInfo culture)
		{
			// One-way only.
			throw new NotSupportedException();
		}
	}
}
