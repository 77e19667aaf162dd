using System.ComponentModel;
using Weltezo.Personality.Conditions;

namespace Weltezo.Personality.Converters
{
    /// <summary>
    /// An else condition has no name or If statement of its own, so the grid shows only its
    /// functions.
    /// </summary>
    public class ConditionPropertyFilter : TypeConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, System.Attribute[] attributes)
        {
            var properties = new PropertyDescriptorCollection(null);
            bool isElse = value is Condition condition && condition.IsElseCondition;
            foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(value, attributes))
            {
                if (!isElse || (prop.Name != "Name" && prop.Name != "If"))
                {
                    properties.Add(prop);
                }
            }
            return properties;
        }
    }
}
