/*
 * Hands values to the menu unchanged and turns menu input back into a bool: bool values pass
 * through, strings are parsed, and anything else, null included, is returned as it came.
 */
using System;
using Weltezo.Menus;
using Weltezo.Menus.Converters;

namespace Weltezo.Titan.Controllers.MenuConverters
{
    public class BooleanCastConverter : MenuPropertyConverter<bool>
    {
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            return value;
        }
        
        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            if (value is bool)
            {
                return value;
            }
            else if (value != null && typeof(bool).IsAssignableFrom(value.GetType()))
            {
                return System.Convert.ToBoolean(value);
            }
            else if (value is string)
            {
                // bool.Parse accepts only "true" or "false" in any case and throws FormatException
                // for other text.
                return bool.Parse((string)value);
            }
            
            return value;
        }
    }
}
