/*
 * Decides whether a link element is shown, from the link type and the bound handle view model. It
 * returns Collapsed when the first value is not an AcwLinkType, when the second value is a
 * ChaseHandleViewModel, or when the type is Beat; every other case is Visible.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Weltezo.Acw.Titan;
using Weltezo.Screens.Touch.ViewModels;

namespace Weltezo.Screens.Touch.Controls
{
	internal class LinkTypeToVisibilityConverter:
		IMultiValueConverter
	{
		public object Convert(Object[] values,
			Type targetType,
			Object parameter,
			System.Globalization.CultureInfo culture)
		{
			// Exactly two values are required, and any other count throws.
			if(values.Length != 2)
			{
				throw new ArgumentOutOfRangeException(nameof(values));
			}

			AcwLinkType linkType;

			if (values[0] is AcwLinkType type)
			{
				linkType = type;
			}
			else
			{
				return Visibility.Collapsed;
			}

			if (values[1] is ChaseHandleViewModel)
				return Visibility.Collapsed;

			return linkType != AcwLinkType.Beat ? Visibility.Visible : Visibility.Collapsed;
		}

		public Object[] ConvertBack(Object value,
			Type[] targetTypes,
			Object parameter,
			System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
