/*
 * Converts between a MenuProperty holding a time span and the representation of the base
 * AcwTimeSpanConverter. Convert unwraps the property's value, returns property.ToString() when the
 * parameter is the string "true", and passes anything other than a property through unchanged.
 * ConvertBack writes into the property found at targetParameter.Parent.Value as the user; an empty
 * string writes the property's DefaultValue. It then returns that property, and when it is not a
 * MenuProperty nothing is written.
 */
using System;
using System.Text;
using Weltezo.Menus;
using Weltezo.Acw.Titan;
using Property = Weltezo.Menus.Property;

namespace Weltezo.Titan.Controllers
{
    public class UnwrapAcwTimeSpanMenuPropertyConverter : AcwTimeSpanConverter
    {
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            MenuProperty property = value as MenuProperty;
            if (property != null)
            {
                if (parameter is string && ((string)parameter) == "true")
                    return property.ToString();
                else
                    return base.Convert(property.Value, null, null);
            }
            return value;
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            MenuProperty property = targetParameter.Parent.Value as MenuProperty;
            if (property != null)
            {
                object newValue = (value is string && ((string)value) == string.Empty) ? property.DefaultValue : base.ConvertBack(value, null, null);
                property.SetValue(newValue, Property.MenuPropertyAuthorCredentials.User, false);
            }
            return targetParameter.Parent.Value;
        }
    }
}
