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
    /// Menu attribute object for boolean properties
    /// </summary>
    public class MenuPropertyBoolAttribute : MenuPropertyAttribute<bool>
    {
        /// <summary>
        /// Factory function for creating an attribute from a boolean menu property
        /// </summary>
        /// <param name="property">The menu property to create the attribute from</param>
        /// <returns></returns>
        public static MenuPropertyBoolAttribute CreateFromProperty(MenuProperty<bool> property)
        {
            // Creating the attribute runs Fill at once, so the function and group are ready on
            // return.
            return new MenuPropertyBoolAttribute(property);
        }
        public MenuPropertyBoolAttribute(MenuProperty<bool> property) : base(property)
        {
        }

        /// <summary>
        /// Creates an attribute function that represents the type of property value for this attribute
        /// </summary>
        /// <returns></returns>
        protected override AttributeFunction CreateRelatedAttributeFunction()
        {
            // menuProperty_valueChanged casts SelectedFunction back to this type, so it must stay
            // OnOffAttributeFunction.
            return new OnOffAttributeFunction(PropertyInfo);
        }

        /// <summary>
        /// Updates the property from the attribute value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void menuProperty_valueChanged(object sender, EventArgs e)
        {
            // The property is written before listeners are raised, so they read the new state.
            PropertyInfo.Value = ((OnOffAttributeFunction)SelectedFunction).State;
            RaiseValueChanged();
        }
        public override bool HasNegativeRange
        {
            get
            {
                // On/off values never go below zero.
                return false;
            }
        }
    }
}
