/*
 * Timecode text binding whose time lives in a bound action parameter instead of a local field.
 * Reading Time or Text goes to the parameter's value. Writing Text parses it with the current
 * frame rate and stores the result back. Any change to the parameter raises Updated. Before
 * WireUpEvents, Time reads as zero and Text cannot be set.
 */
using System;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Menus.TextInput;

namespace Weltezo.Titan.Controllers.TextInput
{
    /// <summary>
    /// Used for when a Timecode parameter needs to be controlled by the text input area
    /// </summary>
    public class TimecodeActionParameterTextInputInformation : TimecodeTextInputInformation, IActionParameterTextInputInformation
    {
        protected readonly MenuCaption caption;

        protected ActionParameter client;

        public TimecodeActionParameterTextInputInformation(MenuCaption caption)
        {
            this.caption = caption;
        }
        public string GetClientPropertyId()
        {
            if (this.client != null)
                return this.client.Id;

            return string.Empty;
        }

        public override void WireUpEvents()
        {
            client = caption.GetProperty(caption.TextInputBoundProperty);
            client.ValueChanged += client_ValueChanged;
        }

        public override void UnWireEvents()
        {
            if (client != null)
            {
                client.ValueChanged -= client_ValueChanged;
                client = null;
            }
        }

        void client_ValueChanged(object sender, EventArgs e)
        {
            OnUpdated();
        }

        public override TimecodeTime Time
        {
            get
            {
                if (client == null)
                {
                    return TimecodeTime.Zero;
                }
                else
                {
                    return client.Value as TimecodeTime;
                }
            }
        }

        public override string Text
        {
            get
            {
                return Time.ToString();
            }
            set
            {
                // Parsing uses the frame rate of the current value, so the parameter keeps its
                // rate when new text is entered.
                client.Value = TimecodeTime.Parse(value, Time.FrameRate);
            }
        }

        /// <summary>
        /// Dispose detaches the parameter handler itself, so disposing a binding that is still
        /// wired leaves no subscription behind.
        /// </summary>
        public override void Dispose()
        {
            // Unwire up my events.
            UnWireEvents();

            base.Dispose();
        }
    }
}
