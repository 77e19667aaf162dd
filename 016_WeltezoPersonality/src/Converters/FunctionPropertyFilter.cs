/*
 * Filters and orders the properties a property grid shows for a Function whose parent is an
 * Attribute. Group-specific properties are kept only when the parent attribute's group matches,
 * and the result is sorted with FunctionAttributeOrder names first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Weltezo.Personality.Converters
{
    public class FunctionPropertyFilter : TypeConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        static string[] FunctionAttributeOrder = new[] {
            "Name",
            "ID",
            "DMXStartConverted",
            "DMXEndConverted",
            "SetControl",
            "Display",
            "TitanDispText",
            "DispText",
            "RangeStart",
            "RangeEnd",
            "Intensity",
        };

        /// <summary>
        /// Maps a property name to the attribute group it belongs to; unlisted properties always
        /// pass.
        /// </summary>
        static Dictionary<string, string> propertyToGroup = new Dictionary<string, string>
        {
            {"Colour",  "Colour" },
            {"Gobo",    "Gobo" },
            {"GoboAngle",   "Gobo" },
            {"GoboSpin",    "Gobo" },
            {"Iris",    "Beam" },
            {"Zoom",    "Beam" },
            {"Intensity",   "Intensity" },
        };



        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, System.Attribute[] attributes)
        {
            var @base = new PropertyDescriptorCollection(null);
            // Any other value, including a Function without an Attribute parent, yields an empty
            // list.
            if (value is Function function && function.Parent is Attribute parentAttribute)
            {
                var funcStep = parentAttribute.Group;
                foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(value, attributes))
                {
                    // For example, GoboSpin is kept only when the parent group equals Gobo, while
                    // Name, absent from the map, always passes.
                    if (!propertyToGroup.TryGetValue(prop.Name, out var genericFunction) || funcStep == genericFunction)
                    {
                        @base.Add(prop);
                    }
                }
            }

            @base = @base.Sort(FunctionAttributeOrder);

            return @base;
        }
    }
}
