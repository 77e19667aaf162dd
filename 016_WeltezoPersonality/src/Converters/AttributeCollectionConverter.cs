/*
 * Lets the property grid pick, from a drop-down, the fixture attribute a mode attribute is linked
 * to. The list and the lookup both come from the fixture two parents above the edited element. The
 * choice is stored as the attribute object and is shown and typed as its id, with null standing
 * for no attribute.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Weltezo.Personality.Converters
{
    /// <summary>
    /// Picks one of the fixture's attributes for a mode attribute (its virtual control), shown by
    /// id. "(none)" stands for no attribute.
    /// </summary>
    public class AttributeCollectionConverter : TypeConverter
    {
        private const string None = "(none)";

        private static Fixture GetFixture(ITypeDescriptorContext context)
        {
            // Walks from the edited element to its parent and then to that parent's parent. Any
            // missing step, or a grandparent that is not a Fixture, gives null.
            var element = context?.Instance as IFixtureElement;
            return element?.Parent?.Parent as Fixture;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text != null)
            {
                // Typed text is looked up as an attribute id in the fixture. An unknown id or a
                // missing fixture gives null, the same as choosing '(none)'.
                return text == None || text.Length == 0 ? null : GetFixture(context)?.LookupAttribute(text);
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // Null, or anything that is not an attribute, shows as '(none)', so the list's
                // null entry reads '(none)'.
                return value is Attribute attribute ? attribute.Id : None;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var fixture = GetFixture(context);
            // Null comes first, so the drop-down still offers '(none)' when no fixture is found.
            var values = new object[] { null }.Concat(fixture != null ? fixture.Attributes.Cast<object>() : Enumerable.Empty<object>());
            return new StandardValuesCollection(values.ToArray());
        }
    }
}
