/*
 * Lets TypeDescriptor-based code turn text or an int into an AcwUserNumber.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Weltezo.Acw.Titan
{
    public class AcwUserNumberConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || sourceType == typeof(int);
        }

        /// <summary>
        /// Text goes through AcwUserNumber.Parse, so invalid text or commas throw FormatException;
        /// an int becomes a single-part number; any other value throws NotSupportedException.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                return AcwUserNumber.Parse((string)value);
            }
            else if (value is int)
            {
                return new AcwUserNumber((int)value);
            }

            throw new NotSupportedException("Couldn't convert value");
        }
    }
}
