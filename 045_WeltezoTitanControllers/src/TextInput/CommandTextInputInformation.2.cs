/*
 * Text-input binding that sends typed keys to a command controller instead of editing its own
 * text. Digits go to the command as float values, a dot is appended as text, and delete and clear
 * act on the command's last cue selection. The displayed text is refreshed only when the bound
 * action parameter changes, so what is shown follows the parameter, not the keys. WireUpEvents
 * must run before any change can reach the display, and UnWireEvents detaches the handler and
 * drops the parameter.
 */
using System;
using System.Globalization;
using Weltezo.Menus;
using Weltezo.Menus.TextInput;

namespace Weltezo.Titan.Controllers.TextInput
{
    /// <summary>
    /// Used for when a command is the parameter that is bound.
    /// </summary>
    public class CommandTextInputInformation : BaseTextInputInformation
    {
        private string stringValue = String.Empty;
        private readonly MenuCaption caption;
        private ActionParameter client;
        private CommandController Command;

        public CommandTextInputInformation(MenuCaption caption, CommandController command)
            : base(caption.TextInputMask, caption.TextInputReplaceExisting, caption.TextInputRevertToReplace)
        {
            this.caption = caption;
            this.Command = command;
        }

        public override void WireUpEvents()
        {
            client = caption.GetProperty(caption.TextInputBoundProperty);
            client.ValueChanged += OnValueChanged;
        }

        void OnValueChanged(object sender, EventArgs e)
        {
            Text = client.Value.ToString();
            CursorPos = Text.Length;
        }

        public override void UnWireEvents()
        {
            if (client != null)
            {
                client.ValueChanged -= OnValueChanged;
                client = null;
            }
        }

        public override string Text
        {
            get
            {
                return stringValue;
            }
            set
            {
                // Updated is raised only on a real change, so the parameter repeating the same
                // value does not cause a redraw.
                if (stringValue != value)
                {
                    stringValue = value;
                    OnUpdated();
                }
            }
        }

        public override void InsertText(string insertText)
        {
            // Check mask
            if (MaskRegex == null || MaskRegex.IsMatch(insertText))
            {
                // While a replace is pending, the last cue selection is removed first, so the new
                // key replaces it instead of adding to it.
                if (PendingReplace)
                {
                    Command.RemoveLastCueSelection(); 
                }

                // After a dot is appended, the same input still goes on to the float parse below.
                // A multi-digit string such as "12" reaches the command as a single float, 12.
                if (insertText == ".")
                {
                    Command.AppendStringAndPreview(".");
                }

                float f = -1;

                if (Single.TryParse(insertText, NumberStyles.Any, CultureInfo.InvariantCulture, out  f))
                {
                    Command.AppendFloat(f);
                } 

                PendingReplace = false;
            }

        }

        /// <summary>
        /// A pending replace removes the last cue selection. Otherwise one character is removed and
        /// the replace timer restarts. Either way the pending state ends.
        /// </summary>
        public override void DeleteLeft()
        {
            if (PendingReplace == true)
            {
                Command.RemoveLastCueSelection();
            }
            else
            {
                Command.Backspace();
                ResetReplaceTimer();
            }
            PendingReplace = false;
 
        }

        public override void Clear()
        {
            Command.RemoveLastCueSelection();
            PendingReplace = false;
        }
    }
}
