/*
 * Binds a boolean menu property to an on/off attribute function: toggling the function writes its
 * State into the property and raises ValueChanged.
 */
using System;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    public class MenuPropertyBoolAttribute : MenuPropertyAttribute<bool>
    {
        #region Constructors

        public static MenuPropertyBoolAttribute CreateFromProperty(MenuProperty<bool> property)
        {
            return new MenuPropertyBoolAttribute(property);
        }

        public MenuPropertyBoolAttribute(MenuProperty<bool> property)
            : base(property)
        { }

        #endregion Constructors

        protected override AttributeFunction CreateRelatedAttributeFunction()
        {
            return new OnOffAttributeFunction(PropertyInfo);
        }

        /// <summary>
        /// The cast holds because CreateRelatedAttributeFunction in this class always returns an
        /// OnOffAttributeFunction.
        /// </summary>
        protected override void menuProperty_valueChanged(object sender, EventArgs e)
        {
            PropertyInfo.Value = ((OnOffAttributeFunction)SelectedFunction).State;
            RaiseValueChanged();
        }

        /// <summary>
        /// An on/off value has no negative side.
        /// </summary>
        public override bool HasNegativeRange
        {
            get { return false; }
        }
    }
}
