/*
 * Maps resolution members to readable text and back by swapping underscores and spaces.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Weltezo.Personality.Converters
{
    /// <summary>
    /// Shows a resolution as "None", "8 Bit", "16 Bit" and so on.
    /// </summary>
    public class ResolutionToStringConverter : EnumConverter
    {
        public ResolutionToStringConverter() : base(typeof(ResolutionValues)) { }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is ResolutionValues)
            {
                // A member named _16_Bit loses its leading underscore and shows as '16 Bit'.
                return value.ToString().TrimStart('_').Replace('_', ' ');
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text != null && text != ResolutionValues.None.ToString())
            {
                // Reverses the display form, so '16 Bit' becomes '_16_Bit' before EnumConverter
                // parses it. 'None' has no underscore and is passed unchanged.
                text = "_" + text.Trim().Replace(' ', '_');
            }
            return base.ConvertFrom(context, culture, text ?? value);
        }
    }
}
