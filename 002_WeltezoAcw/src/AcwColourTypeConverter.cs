/*
 * Lets TypeDescriptor-based code turn strings, ints and uints into AcwColour values: strings go
 * through AcwColour.Parse, and numbers go through the matching constructor.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Weltezo.Acw
{
    public class AcwColourTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || sourceType == typeof(int) || sourceType == typeof(uint);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
                return AcwColour.Parse((string)value);

            if (value is int)
                return new AcwColour((int)value);

            if (value is uint)
                return new AcwColour((uint)value);

            // Any other source type, including null, ends here, because CanConvertFrom advertises
            // only the three types handled above.
            throw new NotSupportedException("Couldn't convert value");
        }
    }
}
