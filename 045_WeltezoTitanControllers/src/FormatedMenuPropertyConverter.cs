/*
 * Rounds numeric menu property values for display according to the property's format string, and
 * reverses that on edit. A format containing "%" multiplies by 100 on the way out and divides by
 * 100 on the way back. Other formats only round to the number of digits after the first dot. The
 * type of the property's default value picks the arithmetic used. The unwrap subclass applies the
 * same logic to a MenuProperty held inside another property.
 */
using System;
using System.Text.RegularExpressions;
using Weltezo.Menus;
using Weltezo.Menus.Property;

namespace Weltezo.Titan.Controllers
{
    public class FormatedMenuPropertyConverter : Weltezo.Menus.Converters.MenuPropertyConverter
    {
        /// <summary>
        /// Captures the run of 0 and # characters right after the first dot in a format string. The
        /// length of that run is the precision.
        /// </summary>
        private static Regex precisionPattern = new Regex(@"\.([0#]*)", RegexOptions.Compiled);

        public override object Convert (object value, ConvertedActionParameter targetParameter, object parameter)
        {
            var formatString = ((MenuProperty)targetParameter.Parent).FormatString;
            var defaultValue = targetParameter.Parent.DefaultValue;
            return Convert(value, formatString, defaultValue);
        }

        /// <summary>
        /// Both public Convert paths use this method. A float default gives float arithmetic, and
        /// in the "%" case any other default is treated as double.
        /// </summary>
        protected object Convert(object value, string formatString, object defaultValue)
        {
            if (!string.IsNullOrEmpty(formatString)) {
                if (formatString.Contains("%")) {
                    if(defaultValue is float) {
                        // Example: 0.256 with format "0.0%" gives 25.6.
                        return (float)Math.Round((float)value*100f, FormatedMenuPropertyConverter.GetPrecision(formatString));
                    } else {
                        return Math.Round((double)value*100d, FormatedMenuPropertyConverter.GetPrecision(formatString));
                    }
                } else {
                    //round to correct num decimal places
                    if(defaultValue is float){
                        return (float)Math.Round((float)value, FormatedMenuPropertyConverter.GetPrecision(formatString));
                    } else if(defaultValue is double){
                        return Math.Round((double)value, FormatedMenuPropertyConverter.GetPrecision(formatString));
                    }
                }
            }
            // If there is no format string, or the format has no "%" and the default is neither
            // float nor double, the value is returned unrounded, or the default is returned when
            // the value is null.
            if(value != null){
                return value;
            }
            return defaultValue;

        }
        /// <summary>
        /// Example: "0.00" gives 2, "#.##%" gives 2, and "0%" gives 0 because it has no dot.
        /// </summary>
        public static int GetPrecision(string formatString)
        {
            if (string.IsNullOrEmpty(formatString)) {
                return 0;
            }
            Match match = precisionPattern.Match(formatString);
            if (match.Success && match.Groups.Count > 1) {
                return match.Groups[1].Length;
            }
            return 0;
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            var formatString = ((MenuProperty)targetParameter.Parent).FormatString;
            var defaultValue = targetParameter.Parent.DefaultValue;
            return ConvertBack(value, formatString, defaultValue);
        }

        protected object ConvertBack(object value, string formatString, object defaultValue)
        {
            if (!string.IsNullOrEmpty(formatString)) {
                if (formatString.Contains("%")) {
                    if(defaultValue is float) {
                        // The value is rounded before dividing. Example: 25.63 with format "0.0%"
                        // becomes 25.6 / 100 = 0.256.
                        return (float)(Math.Round((float)value, GetPrecision(formatString))/100d);
                    } else {
                        return Math.Round((double)value, GetPrecision(formatString))/100d;
                    }
                } else {
                    if(defaultValue is float){
                        return (float)Math.Round((float)value, GetPrecision(formatString));
                    } else if(defaultValue is double){
                        return Math.Round((double)value, GetPrecision(formatString));
                    } else if(defaultValue is int) {
                        // Int defaults accept any value System.Convert.ToInt32 can convert, such
                        // as a numeric string.
                        return System.Convert.ToInt32(value);
                    }
                }
            }
            return value;
        }
    }

	/// <summary>
	/// Converts and formats the MenuProperty inside an MenuProperty, if the targetProperty.value is also a MenuProperty
	/// If the value is not a menuproperty, the converted value is set to the value inside of the MenuProperty.
	/// </summary>
	public class UnwrapFormatedMenuPropertyConverter : FormatedMenuPropertyConverter
	{
		/// <summary>
		/// Converts the Value by using FormatString either converting value and DefaultValue or converting the parameter value
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetParameter"></param>
		/// <param name="parameter"></param>
		/// <returns></returns>
		public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			// Any value that is not a MenuProperty passes through unchanged.
			MenuProperty property = value as MenuProperty;
			if (property != null)
			{
				// A parameter of exactly the string "true" shows the inner property's own text
				// instead of a number.
				if (parameter is string && (string)parameter == "true")
				{
					return property.ToString();
				}

				return Convert(((ActionParameter)property).Value, property.FormatString, ((ActionParameter)property).DefaultValue);
			}
			return value;
		}

		/// <summary>
		/// Converters the Value back by using FormatString either converting value and DefaultValue or converting the parameter value
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetParameter"></param>
		/// <param name="parameter"></param>
		/// <returns></returns>
		public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			MenuProperty property = targetParameter.Parent.Value as MenuProperty;
			if (property != null)
			{
				// Uses the inner property's format string and default value, not the outer
				// property's. The result is then set on the inner property as a user edit.
				object converted = ConvertBack(value, property.FormatString, ((ActionParameter)property).DefaultValue);
				((ActionParameter)property).SetValue(converted, MenuPropertyAuthorCredentials.User, false);
			}
			// The outer value is returned even when it is not a MenuProperty, in which case
			// nothing is set.
			return targetParameter.Parent.Value;
		}
	}
}
