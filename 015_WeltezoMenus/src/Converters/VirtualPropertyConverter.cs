using Weltezo.Menus.Property;
using System;
using System.Linq;
using System.Reflection;

namespace Weltezo.Menus.Converters
{
    public class VirtualPropertyConverter : MenuPropertyConverter
    {

        /// <summary>
        /// Get the details for the converter from the static attribute 
        /// </summary>
        public MenuPropertyConverterAttribute Information { get; set; }

        /// <summary>
        /// Returns a reference to the value inside the converter. This allows the converter
        /// to change the value.
        /// </summary>
        public FieldInfo MemberVariableInformation { get; set; }

        public override Type TargetType
        {
            get
            {
                // The value type comes from the field type's base class; for a generic base, e.g.
                // Foo<int>, the first type argument, int, is used.
                Type type = this.MemberVariableInformation.FieldType.BaseType;

                if (type.IsGenericType)
                {
                    return type.GetGenericArguments().First();
                }


                // Non-generic base types fall back to the base converter's target type.
                return base.TargetType;
            }
        }

        public override object Convert(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            throw new NotImplementedException();
        }

        public override object ConvertBack(object value, ConvertedActionParameter targetParameter, object parameter)
        {
            throw new NotImplementedException();
        }
    }

}
