using System;
using System.Globalization;

using Weltezo.Menus;
using Weltezo.Menus.Converters;


namespace Weltezo.Titan.Controllers
{

  /// <summary>
  /// Converts a float menu property to a string with two decimal places and back.
  /// </summary>
  public class RoundedFloatConverter : MenuPropertyConverter
  {
    /// <summary>
    /// Formats the float value with two decimal places.
    /// </summary>
    public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
    {
      // Always two decimals with a '.' separator, whatever the device locale. For example, 0.5
      // becomes "0.50".
      return ((float)value).ToString("0.00", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Parses the string value back into a float.
    /// </summary>
    public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
    {
      if (!(value is string))
      {
        throw new ArgumentException("This converter only supports string values.");
      }

      string text = (string)value;

      // Empty text, or a lone "." while typing, reads as 0 instead of throwing, so a half-entered
      // value stays usable.
      if (string.IsNullOrEmpty(text))
      {
        return 0f;
      }

      if (text == ".")
      {
        return 0f;
      }

      // Invariant culture, so "1.5" parses the same on every locale. Other text that is not a
      // number still throws.
      return float.Parse(text, CultureInfo.InvariantCulture);
    }
  }

}
