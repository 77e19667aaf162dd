using System;
using Weltezo.Menus.Property;

namespace Weltezo.Menus
{
    /// <summary>
    /// A menu property that shows <see cref="Property"/> through a converted parameter of it, so
    /// that an editor (a wheel) edits the converted value: reading and writing go through the
    /// converted parameter.
    /// </summary>
    public class ConvertedMenuProperty : MenuProperty
    {
        public ConvertedMenuProperty(MenuProperty property, ConvertedActionParameter convertedParameter)
            : base(convertedParameter.Value)
        {
            Property = property;
            ConvertedParameter = convertedParameter;
            Id = property.Id;
            DisplayName = property.DisplayName;
            convertedParameter.ValueChanged += (sender, e) =>
            {
                var args = e as ActionParameterChangedEventArgs;
                OnValueChanged(args?.OldValue, args?.Author ?? MenuPropertyAuthorCredentials.Empty);
            };
        }

        public MenuProperty Property { get; private set; }

        public ConvertedActionParameter ConvertedParameter { get; private set; }

        public override object Value
        {
            get { return ConvertedParameter.Value; }
            set { SetValue(value, MenuPropertyAuthorCredentials.Empty, false); }
        }

        public override bool SetValue(object newValue, MenuPropertyAuthorCredentials author, bool forceChanged = false)
        {
            return ConvertedParameter.SetValue(newValue, author, forceChanged);
        }

        public override Type GetValueType()
        {
            return ConvertedParameter.GetValueType();
        }
    }
}
