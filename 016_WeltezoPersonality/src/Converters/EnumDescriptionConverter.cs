/*
 * Converts enum values to and from the text the grid shows. A member's Description attribute is
 * its text when it has one, and its name otherwise.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Weltezo.Personality.Converters
{
    /// <summary>
    /// Shows enum members by their Description attribute, or by name where they have none.
    /// </summary>
    public class EnumDescriptionConverter : EnumConverter
    {
        public EnumDescriptionConverter(Type type) : base(type) { }

        private string GetText(object value)
        {
            string name = Enum.GetName(EnumType, value);
            // A value that is not a single named member, such as a mix of flags or a number
            // outside the enum, shows as its ToString text.
            if (name == null)
            {
                return value.ToString();
            }
            var description = EnumType.GetField(name).GetCustomAttribute<DescriptionAttribute>();
            return description != null ? description.Description : name;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && EnumType.IsInstanceOfType(value))
            {
                return GetText(value);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text != null)
            {
                // Compares the text with each member's shown text and returns the first match.
                // Text that matches none is passed to EnumConverter, which parses member names.
                foreach (var member in Enum.GetValues(EnumType))
                {
                    if (GetText(member) == text)
                    {
                        return member;
                    }
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
