using System;
using System.ComponentModel;
using System.Reflection;

namespace Weltezo.General.Utilities
{
    /// <summary>
    /// Enum values shown by their [Description] text.
    /// </summary>
    public static class StringEnum
    {
        /// <summary>
        /// The value's Description attribute, or its name when it has none.
        /// </summary>
        public static string GetDescription(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttribute<DescriptionAttribute>(false);
            return attribute?.Description ?? value.ToString();
        }

        /// <summary>
        /// The value whose description (or name) is the given text; Enum.Parse errors otherwise.
        /// </summary>
        public static object Parse(Type type, string description)
        {
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.GetCustomAttribute<DescriptionAttribute>(false)?.Description == description)
                    return field.GetValue(null);
            }
            return Enum.Parse(type, description);
        }
    }
}
