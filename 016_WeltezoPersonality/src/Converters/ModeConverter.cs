/*
 * Supplies the property list for a mode object, flattening RDMModeInfo and AtlaBaseMode when their
 * value exposes exactly one child property. A nested descriptor then replaces the parent row,
 * reading and writing the child through the parent's current value while keeping the parent's
 * label, category and description, so the grid shows one editable row instead of an expandable
 * node.
 */
using System.ComponentModel;


namespace Weltezo.Personality.Converters
{
    public class ModeConverter : TypeConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Get the Dynamic Properties List
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, System.Attribute[] attributes)
        {
            var @base = new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(value, attributes))
            {
                // The null check keeps GetValue from being called without an instance; with no
                // children or several, the parent row stays as it is.
                if (value != null && (prop.Name == "RDMModeInfo" || prop.Name == "AtlaBaseMode"))
                {
                    var childproperties = prop.GetChildProperties(prop.GetValue(value), attributes);
                    if (childproperties.Count == 1)
                    {
                        @base.Add(new ChildPropertyDescriptor(prop, childproperties[0]));
                    }
                    else
                    {
                        @base.Add(prop);
                    }
                }
                else
                {
                    @base.Add(prop);
                }
            }
            return @base;
        }

        /// <summary>
        /// Presents one property of the object held in another property as if it belonged to the
        /// outer component; Name comes from the child but DisplayName from the parent.
        /// </summary>
        class ChildPropertyDescriptor : SimplePropertyDescriptor
        {
            private readonly PropertyDescriptor parent;
            private readonly PropertyDescriptor child;

            public ChildPropertyDescriptor(PropertyDescriptor parent, PropertyDescriptor child) :
                base(parent.ComponentType, child.Name, child.PropertyType)
            {
                this.parent = parent;
                this.child = child;
            }

            /// <summary>
            /// Two-step read: the parent's value on the outer object, then the child property on
            /// that value.
            /// </summary>
            public override object GetValue(object component)
            {
                return child.GetValue(parent.GetValue(component));
            }

            public override void SetValue(object component, object value)
            {
                // Writes into the object the parent property currently returns, so the change
                // lands on that object rather than replacing the parent value.
                child.SetValue(parent.GetValue(component), value);
            }

            public override string Category
            {
                get { return parent.Category; }
            }

            public override string DisplayName
            {
                get { return parent.DisplayName; }
            }

            public override string Description
            {
                get { return parent.Description; }
            }

            public override bool CanResetValue(object component)
            {
                return child.CanResetValue(component);
            }

            public override void ResetValue(object component)
            {
                child.ResetValue(parent.GetValue(component));
            }

            public override TypeConverter Converter
            {
                get
                {
                    return child.Converter;
                }
            }

            public override object GetEditor(System.Type editorBaseType)
            {
                return child.GetEditor(editorBaseType);
            }
        }
    }
}
