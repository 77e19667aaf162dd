/*
 * Read-only action parameter whose value is computed from several parent parameters by a
 * multi-property converter. It subscribes to each parent's ValueChanged and re-raises the change
 * as its own, so listeners see an update whenever any input changes. Value is recomputed on every
 * read, and Dispose detaches from the parents. It also relays clear-input requests for text input
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Weltezo.Menus.Converters
{
    public class MultiConvertedActionParameter: ActionParameter,ITextInputControl, IDisposable
    {
        public IMultiPropertyConverter Converter { get; private set; }
        public Object Parameter { get; private set; }

        List<ActionParameter> parents = new List<ActionParameter>();

        public MultiConvertedActionParameter(IEnumerable<ActionParameter> properties, IMultiPropertyConverter converter, Object parameter)
        {
            // A null properties sequence or a null parent raises a NullReferenceException, which
            // is rethrown as an ObvolinActionScriptException. Parents added before the failure
            // stay subscribed.
            try
            {
                foreach (ActionParameter parent in properties)
                {
                    this.AddParent(parent);
                }

                Converter = converter;
                Parameter = parameter;
            }
            catch (NullReferenceException e)
            {
                throw new ObvolinActionScriptException("Couldn't bind MultiConvertedActionParameter, did you forget to initialise the parent?", e);
            }
        }

        private void AddParent(ActionParameter property)
        {
            property.ValueChanged += new EventHandler(property_ValueChanged);
            parents.Add(property);
        }

        private void RemoveParent(ActionParameter property)
        {
            // A fresh handler instance still unsubscribes, because delegates compare equal when
            // their target and method match.
            property.ValueChanged -= new EventHandler(property_ValueChanged);
            parents.Remove(property);
        }


        void property_ValueChanged(object sender, EventArgs e)
        {
            // The arguments are read as ActionParameterChangedEventArgs, so their old value and
            // author are forwarded as this parameter's change.
            ActionParameterChangedEventArgs args = e as ActionParameterChangedEventArgs;

            this.OnValueChanged(args.OldValue, args.Author);
        }


        public override object Value
        {
            get
            {
                // Nothing is cached; each read hands the converter the whole parent list.
                return Converter.Convert(parents, this.Parameter);
            }
            set
            {
                throw new ObvolinPropertyException("Can't set the value of a multi-converted property");
            }
        }

        public void RequestClearTextInput()
        {
            // With no subscribers the request does nothing.
            if (RequestClearInputField != null)
            {
                RequestClearInputField(this, EventArgs.Empty);
            }
        }

        public event EventHandler RequestClearInputField;

        #region IDisposable Members

        public void Dispose()
        {
            // After disposal parent changes no longer reach this parameter, and Value passes the
            // converter an empty list.
            foreach(ActionParameter parent in parents)
            {
                parent.ValueChanged -= new EventHandler(property_ValueChanged);

            }

            parents.Clear();
        }

        #endregion
    }
}
