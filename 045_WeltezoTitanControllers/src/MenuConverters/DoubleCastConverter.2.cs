using System;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers.MenuConverters
{
    public class DoubleCastConverter : MenuPropertyConverter<double>
    {
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            return value;
        }
        
        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if (value is double)
            {
                return value;
            }
            else if (value is float)
            {
                return System.Convert.ToDouble(value);
            }
            else if (value is int)
            {
                return System.Convert.ToDouble(value);
            }
            else if (value != null && typeof(double).IsAssignableFrom(value.GetType()))
            {
                return System.Convert.ToDouble(value);
            }
            else if (value is string)
            {
                // The invariant culture makes "1.5" read as 1.5 whatever the system locale, and
                // unparseable text throws FormatException.
                return double.Parse(value as string, System.Globalization.CultureInfo.InvariantCulture);
            }
            
            return value;
        }
    }
}
