/*
 * Applies the beat count conversion to an AcwBeatCount held inside another MenuProperty. For
 * display, the base converter runs on the inner value. For edits, the input is decoded to a
 * double, rebuilt as an AcwBeatCount and set on the inner property as a user edit.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    internal class UnwrapAcwBeatCountMenuPropertyConverter : AcwBeatCountConverter
    {
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            var property = value as MenuProperty;
            if (property != null) {
                // A parameter of exactly "true" shows the inner property's own text instead of the
                // converted count.
                bool toString = (parameter is string) && ((string)parameter == "true");
                return toString
                    ? property.ToString()
                    : base.Convert(property.Value, null /*targetParameter */, null/*parameter*/);
            }
            return value;
        }

        public override object ConvertBack(Object value, ConvertedActionParameter targetParameter, Object parameter)
        {
            var property = targetParameter.Parent.Value as MenuProperty;
            if (property != null) {
                // First use the base convertBack function to decode the given value    
                var convertedValue = base.ConvertBack(value, null, property.DefaultValue);

                // deal with PaletteBeatCountSource enum (-2 & -1)
                double doubleValue = (double)convertedValue;
                // Zero or less is cast to AcwBeatCountSource and positive values become a count,
                // the same rule the base Convert uses to read the value.
                if (doubleValue <= 0) {
                    convertedValue = new AcwBeatCount((AcwBeatCountSource)doubleValue);
                } else {
                    convertedValue = new AcwBeatCount(doubleValue);
                }

                // Then set the converted value on the property
                property.SetValue(convertedValue, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.User, false);
            }
            // The outer value is returned whether or not it held a property.
            return targetParameter.Parent.Value;
        }
    }
}
