using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Helper.Converter
{
    /// <summary>
    /// Gives TrueValue when all the bound values are equal, else FalseValue.
    /// </summary>
    public class MultiEqualityConverter : IMultiValueConverter
    {
        public object TrueValue { get; set; } = true;

        public object FalseValue { get; set; } = false;

        public virtual object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Skip(1).All(v => Equals(v, values[0])) ? TrueValue : FalseValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Gives TrueValue when every bound value is true, else FalseValue.
    /// </summary>
    public class MultiTrueEqualityConverter : MultiEqualityConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.All(v => v is bool b && b) ? TrueValue : FalseValue;
        }
    }
}
