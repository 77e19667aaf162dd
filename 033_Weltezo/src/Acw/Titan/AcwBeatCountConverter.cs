/*
 * Converts strings to AcwBeatCount for the TypeConverter attribute on that struct, and accepts
 * only string input.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Weltezo.Acw.Titan
{
    public class AcwBeatCountConverter : TypeConverter
    {
        public override Boolean CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(String);
        }

        public override Object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, Object value)
        {
            if (value is String)
            {
                AcwBeatCount result;
                AcwBeatCount.TryParse((String)value, out result); // Ignore the error result and use the default of 1:1
                return (result);
            }

            // Non-string values, including null, throw here instead of falling back to 1:1.
            throw new NotSupportedException("Couldn't convert value");
        }
    }
}
