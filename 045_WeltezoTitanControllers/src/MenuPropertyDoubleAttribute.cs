/*
 * Binds a double menu property to a range attribute function, copying RangeValue back into the
 * property whenever the function changes and then raising ValueChanged.
 */
using System;
using Weltezo.Menus;

namespace Weltezo.Titan.Controllers
{
    public class MenuPropertyDoubleAttribute : MenuPropertyAttribute<double>
    {
        #region Constructors

        public static MenuPropertyDoubleAttribute CreateFromProperty(MenuProperty<double> property)
        {
            return new MenuPropertyDoubleAttribute(property);
        }

        public MenuPropertyDoubleAttribute(MenuProperty<double> property)
            : base(property)
        { }


        #endregion Constructors

        protected override AttributeFunction CreateRelatedAttributeFunction()
        {
            return new RangeAttributeFunction(PropertyInfo);
        }

        protected override void menuProperty_valueChanged(object sender, EventArgs e)
        {
            PropertyInfo.Value = ((RangeAttributeFunction)SelectedFunction).RangeValue;
            RaiseValueChanged();
        }

        /// <summary>
        /// True only when the property's MinValue is below zero, e.g. a range of -1 to 1 gives true
        /// and 0 to 100 gives false; with no property it reports false.
        /// </summary>
        public override bool HasNegativeRange
        {
            get
            {
                if (PropertyInfo == null)
                    return false;
                return PropertyInfo.MinValue < 0;
            }
        }
    }
}
