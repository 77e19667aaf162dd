using System;
using System.Text.RegularExpressions;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Converters;
using Weltezo.Menus.Property;
using Weltezo.Titan.Controllers.Editor.Playbacks;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Converter between the MenuProperty.FormatString format and actual values
	/// If the FormatString consists no format decimals, the value wont be rounded.	
	/// </summary>
	public class FormatedMenuPropertyConverter : MenuPropertyConverter
	{
		private static Regex precisionPattern = new Regex(@"\.([0#]*)", RegexOptions.Compiled);

		/// <summary>
		/// If the FormatString consists no format decimals, the value wont be rounded.	
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetParameter"></param>
		/// <param name="parameter"></param>
		/// <returns></returns>
		public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			// The parent of the target parameter must be a MenuProperty, otherwise this cast
			// throws InvalidCastException.
			string formatString = ((MenuProperty)targetParameter.Parent).FormatString;
			object defaultValue = ((MenuProperty)targetParameter.Parent).DefaultValue;
			return Convert(value, formatString, defaultValue);
		}

		/// <summary>
		/// Converters the given <param name="value" /> 
		/// </summary>
		/// <param name="value">value to convert</param>
		/// <param name="formatString">formatter to use</param>
		/// <param name="defaultValue">type of the value, if value is null</param>
		/// <returns>formated value</returns>
		protected object Convert(object value, string formatString, object defaultValue)
		{
			// With an empty format string nothing is rounded or scaled. The value passes through,
			// or the default is used when the value is null.
			if (!string.IsNullOrEmpty(formatString))
			{
				// A "%" format shows fractions as percentages, for example 0.255 becomes 25.5.
				// ConvertBack divides by 100 to undo this.
				if (formatString.Contains("%"))
				{
					// The default value's type picks the cast. The value must be boxed as that
					// exact type, because unboxing a float as a double throws.
					if (defaultValue is float)
					{
						return (float)Math.Round((float)value * 100f, GetPrecision(formatString));
					}
					return Math.Round((double)value * 100f, GetPrecision(formatString));
				}
				if (defaultValue is float)
				{
					return (float)Math.Round((float)value, GetPrecision(formatString));
				}
				if (defaultValue is double)
				{
					return Math.Round((double)value, GetPrecision(formatString));
				}
			}

			// This path is reached only without a format string, or with a format whose default
			// value is neither float nor double.
			if (value != null)
				return value;
			return defaultValue;
		}

		public static int GetPrecision(string formatString)
		{
			if (string.IsNullOrEmpty(formatString))
				return 0;

			// Only the first dot followed by 0 or # characters is taken into account.
			Match match = precisionPattern.Match(formatString);
			if (match.Success && match.Groups.Count > 0)
			{
				return match.Groups[1].Length;
			}
			// No decimal part in the format means a precision of 0, so Math.Round rounds to whole
			// numbers.
			return 0;
		}

		/// <summary>
		/// If the FormatString consists no format decimals, the value wont be rounded.	
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetParameter"></param>
		/// <param name="parameter"></param>
		/// <returns></returns>
		public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			string formatString = ((MenuProperty)targetParameter.Parent).FormatString;
			object defaultValue = ((MenuProperty)targetParameter.Parent).DefaultValue;
			return ConvertBack(value, formatString, defaultValue);
		}

		protected object ConvertBack(object value, string formatString, object defaultValue)
		{
			// ConvertBack reverses Convert. It rounds first and divides second, so the stored
			// fraction keeps the displayed precision.
			if (!string.IsNullOrEmpty(formatString))
			{
				if (formatString.Contains("%"))
				{
					if (defaultValue is float)
					{
						return (float)(Math.Round((float)value, GetPrecision(formatString)) / 100d);
					}
					return Math.Round((double)value, GetPrecision(formatString)) / 100d;
				}
				if (defaultValue is float)
				{
					return (float)Math.Round((float)value, GetPrecision(formatString));
				}
				if (defaultValue is double)
				{
					return (double)Math.Round((double)value, GetPrecision(formatString));
				}
				if (defaultValue is int)
				{
					// Int defaults are rounded by Convert.ToInt32, which uses banker's rounding,
					// so 2.5 becomes 2.
					return System.Convert.ToInt32(value);
				}
			}
			return value;
		}
	}

	/// <summary>
	/// Converter between MenuProperty.Value and assigned TimecodeTime.FrameRate
	/// Copies TimecodeTime.Time
	/// </summary>
	public class TimecodeFrameRateConverter : MenuPropertyConverter
	{
		/// <summary>
		/// Converts a TimecodeTime object into the FrameRate the object has assigned
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetParameter"></param>
		/// <param name="parameter"></param>
		/// <returns></returns>
		public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			// Values that are not timecodes report Automatic, so the menu always shows a valid
			// frame rate.
			if (value is TimecodeTime)
			{
				return ((TimecodeTime)value).FrameRate;
			}
			return AcwFrameRate.Automatic;
		}

		/// <summary>
		/// Converts a TimecodeTime object <param name="value">value</param> into the FrameRate the object should have assigned
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetParameter"></param>
		/// <param name="parameter"></param>
		/// <returns></returns>
		public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
		{
			ObservableTimecodeTime time = targetParameter.Parent.Value as ObservableTimecodeTime;
			// A new instance is created only when the rate differs. Replacing the object, rather
			// than changing it, is what signals the change to the binding. The unboxing cast
			// throws if the value is not an AcwFrameRate.
			if (time != null && time.FrameRate != (AcwFrameRate)value)
			{
				time = new ObservableTimecodeTime(TimecodeTime.ConvertFrameRate(time, (AcwFrameRate)value));
			}
			return time;
		}
	}
}
