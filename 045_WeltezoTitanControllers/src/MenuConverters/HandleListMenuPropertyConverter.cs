/*
 * Turns a menu value into a list of Handle objects, accepting an existing handle sequence, user
 * numbers, a single ID or a braced text list. Each single item is resolved by a
 * HandleSearchMenuPropertyConverter over the same searcher, so lookup rules live there and this
 * class only splits and collects.
 */
using System;
using System.Collections.Generic;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Converters;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.MenuConverters
{
	public class HandleListMenuPropertyConverter : MenuPropertyConverter<IEnumerable<Handle>>
	{
		HandleSearchMenuPropertyConverter itemConverter;

		public HandleListMenuPropertyConverter(IHandleSearcher handles)
		{
			itemConverter = new HandleSearchMenuPropertyConverter(handles);
		}

		/// <summary>
		/// Only ConvertBack produces anything; the display direction always yields null.
		/// </summary>
		public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			return null;
		}

		public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			var handles = new List<Handle>();

			if (value is IEnumerable<Handle>)
			{
				return value;
			}
            else if (value is IEnumerable<AcwUserNumber>)
			{
                foreach (var userNumber in value as IEnumerable<AcwUserNumber>)
				{
					// The item result is cast with as, so anything that is not a Handle, such as
					// an unresolved HandleReference, is added as null.
					handles.Add(itemConverter.ConvertBack(userNumber, targetParameter, parameter) as Handle);
				}
			}
            else if (value is AcwUserNumber || value is int)
            {
                handles.Add(itemConverter.ConvertBack(value, targetParameter, parameter) as Handle);
            }
			else if (value is string)
			{
                //Assume this is a string containing a list of users.  This must be split and then converted accordingly.
                //Bracket delimited, comma and semicolon separated
                var s = ((string)value).Trim('{', '}').Split(new char[] { ',', ';'});
                // For "{3;PanelUN=7}" the braces are trimmed and the split gives "3" and
                // "PanelUN=7"; the first goes in as an int ID, the second as text for key-based
                // lookup.
                foreach (var item in s)
				{
                    var i = 0;
                    if (int.TryParse(item, out i))
					{
						// ID
                        handles.Add(itemConverter.ConvertBack(i, targetParameter, parameter) as Handle);
					}
					else
					{
						// User number as string
                        handles.Add(itemConverter.ConvertBack(item, targetParameter, parameter) as Handle);
					}
				}
			}

            // Any other input type, including null, yields an empty list.
            return handles;
		}
	}
}
