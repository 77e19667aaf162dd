/*
 * Binds a caption's text input to the ActionParameter that the caption names as its bound
 * property, and keeps the text being typed in a buffer. WireUpEvents must run first: it picks the
 * property, chooses the setter and fills the buffer from the property's text. Writing Text
 * converts the typed string to the property's current value type and stores it. Reading Text gives
 * the buffer unless the property's text has changed since it was last seen. Value changes from the
 * property and clear requests from a text-input control are handled through events that
 * UnWireEvents detaches.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Weltezo.Menus.TextInput
{
    public class ActionParameterTextInputInformation : BaseTextInputInformation, IActionParameterTextInputInformation
    {
        protected readonly MenuCaption caption;
        protected ActionParameter client = null;

        /// <summary>
        /// The buffer is the text shown. stringValue is the property's text as last seen, and
        /// comparing against it detects changes made elsewhere.
        /// </summary>
        private string buffer = string.Empty;
        private string stringValue = string.Empty;

        /// <summary>
        /// Assigned in WireUpEvents, so setting Text before wiring would call a null delegate if a
        /// client were present.
        /// </summary>
        private ValueSetter SetValue;
        /// <summary>
        /// Set by a clear request, so the next Text write empties the buffer instead of keeping the
        /// written text. It is reset after that one write.
        /// </summary>
        private bool clearBuffer = false;

        public ActionParameterTextInputInformation(MenuCaption caption) :
            base(caption.TextInputMask, caption.TextInputReplaceExisting, caption.TextInputRevertToReplace)
        {
            this.caption = caption;
        }

        public string GetClientPropertyId()
        {
            if (client != null)
            {
                return client.Id;
            }

            // Also the result after UnWireEvents, which sets client to null.
            return string.Empty;
        }

        public override void WireUpEvents()
        {
            client = caption.GetProperty(caption.TextInputBoundProperty);
            SetValue = SetAnyValue;
            client.ValueChanged += client_ValueChanged;

            if (this.client is ITextInputControl control)
            {
                control.RequestClearInputField += ActionParameterTextInputInformation_TextBoxClear;
            }

            // The buffer starts as the property's text, so the field opens showing the current
            // value.
            this.buffer = client.ToString();
            this.stringValue = buffer;
        }

        public override void UnWireEvents()
        {
            if (client != null)
            {
                // After unwiring, client is null, so the Text getter returns the last buffer and
                // the setter only updates the buffer.
                client.ValueChanged -= client_ValueChanged;

                if (this.client is ITextInputControl control)
                {
                    control.RequestClearInputField -= ActionParameterTextInputInformation_TextBoxClear;
                }
                client = null;
            }
        }

        private void ActionParameterTextInputInformation_TextBoxClear(object sender, System.EventArgs e)
        {
            clearBuffer = true;
        }

        void client_ValueChanged(object sender, EventArgs e)
        {
            // A change from any source updates the selection length and then notifies listeners.
            UpdateSelectionLength();
            OnUpdated();
        }

        public override string Text
        {
            get
            {
                if (client != null)
                {
                    var s = client.ToString();
                    // A change made elsewhere replaces whatever is being typed. If an int property
                    // is set elsewhere so that its text becomes "5", the next read returns "5" and
                    // the typed text is dropped.
                    if (stringValue != s)
                    {
                        buffer = s;
                        stringValue = buffer;
                    }
                }
                return this.buffer;
            }
            set
            {
                if (client != null)
                {
                    SetValue(value);
                    // Recording the property's text right after the write keeps the getter from
                    // seeing its own write as an outside change. For an int property, typing "1a"
                    // stores 0, and the buffer keeps "1a" because stringValue now equals the
                    // property's text.
                    stringValue = client.ToString();
                }

                if (clearBuffer)
                {
                    buffer = string.Empty;
                }
                else
                {
                    buffer = value;
                }
                clearBuffer = false;
            }
        }

        private delegate void ValueSetter(string value);

        /// <summary>
        /// The parser is chosen by the runtime type of the property's current value, not by the
        /// text. Each setter stores a value of that same type, so the choice stays the same across
        /// writes. A null value or any other type throws.
        /// </summary>
        private void SetAnyValue(string stringValue)
        {
            var val = client.Value;

            if (val is string)
            {
                SetStringValue(stringValue);
            }
            else if (val is int)
            {
                SetIntegerValue(stringValue);
            }
            else if (val is float)
            {
                SetFloatingPointValue(stringValue);
            }
            else if(val is double)
            {
                SetDoubleValue(stringValue);
            }
            else if (val is bool)
            {
                SetBooleanValue(stringValue);
            }
            else
            {
                throw new ObvolinMenuException($"No parser for ActionParameter type {(val ==null ? "NULL" : val.GetType().ToString())}, parameter ID {client.Id}" );
            }
        }


        private void SetStringValue(string value)
        {
            client.Value = value;
        }

        private void SetIntegerValue(string value)
        {
            // Parses with the current culture. Text that fails, such as "1.5" or "", stores 0.
            int.TryParse(value, out int intval);

            client.Value = intval;
        }

        private void SetFloatingPointValue(string value)
        {
            // Uses the invariant culture with NumberStyles.Any: "1.5" gives 1.5, and "1,5" gives
            // 15 because the comma is read as a thousands separator. A failed parse stores 0.
            _ = float.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out float intval);

            client.Value = intval;
        }

        private void SetDoubleValue(string value)
        {
            _ = double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out double doubleval);

            client.Value = doubleval;

        }

        private void SetBooleanValue(string value)
        {
            // Accepts "true" or "false" in any letter case, with surrounding spaces allowed.
            // Anything else stores false.
            _ = bool.TryParse(value, out bool boolval);

            client.Value = boolval;
        }

        public override void Dispose()
        {
            // Detaching the events before base disposal stops the property's events from calling
            // back into this object after it is disposed.
            UnWireEvents();
            base.Dispose();
        }
    }
}
