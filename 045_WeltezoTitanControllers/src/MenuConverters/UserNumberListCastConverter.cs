/*
 * Turns menu text into a list of AcwUserNumber by stripping braces, splitting on commas and
 * converting each part with a UserNumberCastConverter. An existing user-number sequence passes
 * through, and Convert always returns null.
 */
using System;
using System.Collections.Generic;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Converters;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.MenuConverters
{
	public class UserNumberListCastConverter : MenuPropertyConverter<IEnumerable<AcwUserNumber>>
	{
		UserNumberCastConverter itemConverter;

		public UserNumberListCastConverter()
		{
			itemConverter = new UserNumberCastConverter();
		}

		public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			return null;
		}

		public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
		{
            var userNumbers = new List<AcwUserNumber>();

			if (value is IEnumerable<AcwUserNumber>)
			{
				return value;
			}

			if (value is string)
			{
                // Assume this is a string containing a list of users.  This must be split and then converted accordingly.
                // Bracket delimited.  '{1,2,3}'
                var s = ((string)value).Trim('{', '}').Split(',');
                // "{1,2,3}" trims to "1,2,3" and splits into three parts, each converted on its
                // own; parts whose conversion returns null are skipped.
                foreach (var item in s)
				{
                    var number = itemConverter.ConvertBack(item, targetParameter, parameter);
                    if (number != null)
                    {
                        userNumbers.Add((AcwUserNumber)number);
                    }
				}
			}
            // Any non-string input that is not a user-number sequence, including null, returns an
            // empty list.
            return userNumbers;
		}
	}
}
