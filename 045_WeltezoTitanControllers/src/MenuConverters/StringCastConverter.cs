/*
 * Renders any menu value as text: null becomes an empty string, enums use their description,
 * formattable values use the invariant culture, and everything else uses ToString.
 */
using System;
using System.Globalization;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers.MenuConverters
{
	public class StringCastConverter : MenuPropertyConverter<string>
	{
		public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			return value;
		}

		public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			if (value == null)
			{
				return string.Empty;
			}

			if (value is string)
			{
				return value;
			}

			// Enums implement IFormattable, so this check must come before the IFormattable one,
			// or enums would render by name instead of by description.
			if (value.GetType().IsEnum)
			{
				return ((Enum)value).GetDescription();
			}

			if (value is IFormattable)
			{
				return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
			}

			return value.ToString();
		}
	}
}
