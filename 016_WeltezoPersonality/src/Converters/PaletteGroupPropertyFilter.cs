/*
 * Shows only the Name and Count properties of an object in a property grid, hiding every other
 * one.
 */
using System.ComponentModel;
using System.Linq;

namespace Weltezo.Personality.Converters
{
    public class PaletteGroupPropertyFilter : TypeConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        static string[] Properties = new[]
        {
            "Name",
            "Count"
        };

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, System.Attribute[] attributes)
        {
            var @base = new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(value, attributes))
            {
                // Exact, case-sensitive match; the result keeps the source order, not the order of
                // the array.
                if(Properties.Contains(prop.Name))
                {
                    @base.Add(prop);
                }
            }

            return @base;
        }
    }
}
