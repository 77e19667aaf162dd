/*
 * Adapts AcwBeatCountConverter to values held inside a MenuProperty. Convert unwraps the property
 * and formats its value through the base converter, or returns the property's own text when the
 * parameter is "true". ConvertBack converts the typed value through the base, builds an
 * AcwBeatCount from it and writes it into the parent's MenuProperty in place.
 */
using System;
using Weltezo.Menus;
using Weltezo.Menus.Converters;
using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers
{
    class UnwrapAcwBeatCountMenuPropertyConverter : AcwBeatCountConverter
    {
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            ////unwraps the beatcount from its menuproperty wrapper.
            MenuProperty mp = value as MenuProperty;
            if(mp != null)
            {
                if (parameter is string && (string)parameter == "true")
                {
                    return mp.ToString();
                }
                return base.Convert(mp.Value, null, null);
            }
            return value;
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            MenuProperty mp = targetParameter.Parent.Value as MenuProperty;
            if (mp != null)
            {
                //a value of zero or less is a special beat source number
                object convertedValue = base.ConvertBack(value, null, mp.DefaultValue);
                // The base result must be a boxed double or this cast throws, and -2.7 is
                // truncated to -2 before it becomes a source.
                double doubleValue = (double)convertedValue;
                if (doubleValue <= 0)
                {
                    convertedValue = new AcwBeatCount((AcwBeatCountSource)(int)doubleValue);
                }
                else
                {
                    convertedValue = new AcwBeatCount(doubleValue);
                }
                mp.SetValue(convertedValue, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.User, false);
            }
            // The parent value is returned either way, and when it is not a MenuProperty the typed
            // value is dropped.
            return targetParameter.Parent.Value;
        }
    }
}
