/*
 * Turns text into an AcwGraphicId for TypeDescriptor-based callers by handing it to
 * AcwGraphicId.Parse; strings are the only source type it accepts.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Weltezo.Acw.Graphics
{
    public class AcwGraphicIdTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
                return AcwGraphicId.Parse((string)value);

            // Null and any non-string value end up here.
            throw new NotSupportedException("Couldn't convert value");
        }
    }
}
