/*
 * Passes an object's properties through to a property grid unchanged, except that
 * AttributeLinksString is dropped while the shared advanced-properties switch is off.
 */
using System.ComponentModel;

namespace Weltezo.Personality.Converters
{
    public class ModeCellPropertyFilter : TypeConverter
    {
        /// <summary>
        /// Static, so one setting governs every object using this converter; it starts on, showing
        /// all properties.
        /// </summary>
        private static bool showAdvancedProperties = true;
        public static bool ShowAdvancedProperties
        {
            get { return showAdvancedProperties; }
            set { showAdvancedProperties = value; }
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, System.Attribute[] attributes)
        {
            var @base = new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(value, attributes))
            {
                if (prop.Name != "AttributeLinksString" || ShowAdvancedProperties)
                    @base.Add(prop);
            }


            return @base;
        }
    }
}
