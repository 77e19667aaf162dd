/*
 * Parses a string into a value of the enum type given as the converter parameter, using that
 * type's component-model TypeConverter in ConvertBack.
 */
using System;
using System.ComponentModel;

namespace Weltezo.Menus.Maths
{
    /// <summary>
    /// A converter that converts a string back to a value of the enum type given as parameter.
    /// </summary>
    public class EnumConverter : Converters.MenuPropertyConverter
    {
        /// <inheritdoc />
        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            // The parameter must be a Type; any other object makes this cast throw
            // InvalidCastException, and a null parameter fails at the IsEnum check.
            Type type = (Type)parameter;
            // Stays null when no converter can read strings, so the caller then gets null rather
            // than an exception.
            object result = null;
            if (!type.IsEnum)
            {
                throw new ArgumentException(String.Format("Type {0} is not a enum", type.Name));
            }
            // Only string input is parsed; any other value, including null, falls through to the
            // exception at the end.
            if (value is string)
            {
                TypeConverter converter = TypeDescriptor.GetConverter(type);
                if (converter != null)
                {
                    if (converter.CanConvertFrom(typeof(string)))
                    {
                        // For an enum type with a member named Open, the string "Open" yields that
                        // member boxed as the enum type.
                        result = converter.ConvertFromString(value.ToString());
                    }
                    
                }
                return result;
            }
            throw new Exception(String.Format("could not convert value"));
        }

    }
}
