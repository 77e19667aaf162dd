/*
 * Turns a CueProperties value into its enum name, optionally placed into a format string given as
 * the parameter. ConvertBack always returns null. Example: a parameter of "Col {0}" gives "Col "
 * followed by the name.
 */
using System;

using Weltezo.General.Utilities;
using Weltezo.Acw;

using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers.Editor.Playbacks
{
	public class CuePropertyToColumnConverter : MenuPropertyConverter
	{
		public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			string result = String.Empty;
			// Values that are not a defined CueProperties member yield an empty string, which is
			// still formatted.
			if ( value is CueProperties && Enum.IsDefined(typeof(CueProperties), value) )
				result = Enum.GetName(typeof(CueProperties), value);

			string strParameter = parameter as String;
			if ( strParameter != null )
				return String.Format(strParameter, result);

			return result;
		}

		public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			return null;
		}
	}
}
