using System;
using System.Linq;
using System.Reflection;

using Weltezo.Titan.Controllers;
using Weltezo.Titan.Model;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.Services;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Menu attribute object for double properties
    /// </summary>
    public class MenuPropertyDoubleAttribute : MenuPropertyAttribute<double>
    {
        /// <summary>
        /// Factory function for creating an attribute from a double menu property
        /// </summary>
        /// <param name="property">The menu property to create the attribute from</param>
        /// <returns></returns>
        public static MenuPropertyDoubleAttribute CreateFromProperty(MenuProperty<double> property)
        {
            // Creating the attribute runs Fill at once, so the range function exists on return.
            return new MenuPropertyDoubleAttribute(property);
        }
        public MenuPropertyDoubleAttribute(MenuProperty<double> property) : base(property)
        {
        }

        /// <summary>
        /// Creates an attribute function that represents the type of property value for this attribute
        /// </summary>
        /// <returns></returns>
        protected override AttributeFunction CreateRelatedAttributeFunction()
        {
            // menuProperty_valueChanged casts SelectedFunction back to this type, so it must stay
            // RangeAttributeFunction.
            return new RangeAttributeFunction(PropertyInfo);
        }

        /// <summary>
        /// Updates the property from the attribute value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void menuProperty_valueChanged(object sender, EventArgs e)
        {
            // The property is written before listeners are raised, so they see the updated value.
            PropertyInfo.Value = (double)((RangeAttributeFunction)SelectedFunction).RangeValue;
            RaiseValueChanged();
        }
        public override bool HasNegativeRange
        {
            get
            {
                // True only for a negative minimum. For example, MinValue -10 gives true, while 0
                // or a null property gives false.
                if (PropertyInfo == null)
                    return false;
                else
                    return PropertyInfo.MinValue < 0;
            }
        }
    }
}
