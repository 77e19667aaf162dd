using System;
using Weltezo.Menus.Converters;
using Weltezo.Menus.Property;

namespace Weltezo.Menus
{
    /// <summary>
    /// A view of the <see cref="Parent"/> parameter through a converter: reading converts the
    /// parent's value, writing converts back and sets the parent. Changes of the parent are
    /// reported as changes of this parameter.
    /// </summary>
    public class ConvertedActionParameter : ActionParameter, ITextInputControl
    {
        public ConvertedActionParameter(ActionParameter parent, IMenuPropertyConverter converter, object parameter = null)
        {
            if (parent == null)
            {
                throw new ObvolinActionScriptException("Couldn't bind ConvertedActionParameter, did you forget to initialise the parent?");
            }

            Parent = parent;
            Converter = converter;
            Parameter = parameter;
            Id = parent.Id;
            parent.ValueChanged += Parent_ValueChanged;
        }

        public event EventHandler RequestClearInputField;

        public ActionParameter Parent { get; private set; }

        public IMenuPropertyConverter Converter { get; private set; }

        public object Parameter { get; private set; }

        private void Parent_ValueChanged(object sender, EventArgs e)
        {
            var args = e as ActionParameterChangedEventArgs;
            OnValueChanged(args == null ? null : Converter.Convert(args.OldValue, this, Parameter), args == null ? MenuPropertyAuthorCredentials.Empty : args.Author);
        }

        public override object Value
        {
            get { return Converter.Convert(Parent.Value, this, Parameter); }
            set { SetValue(value, MenuPropertyAuthorCredentials.Empty, false); }
        }

        public override bool SetValue(object newValue, MenuPropertyAuthorCredentials author, bool forceChanged = false)
        {
            var converted = Converter.ConvertBack(CoerceValue(newValue), this, Parameter, out bool valueChanged);
            if (!valueChanged)
            {
                return false;
            }
            // The parent raises the change, which comes back here through Parent_ValueChanged.
            return Parent.SetValue(converted, author, forceChanged);
        }

        public override Type GetValueType()
        {
            return Converter.TargetType ?? base.GetValueType();
        }

        public void RequestClearTextInput()
        {
            RequestClearInputField?.Invoke(this, EventArgs.Empty);
        }
    }
}
