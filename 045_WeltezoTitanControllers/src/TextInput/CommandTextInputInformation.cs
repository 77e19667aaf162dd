/*
 * Turns keystrokes into edits on a CommandController rather than edits to its own text. Digits and
 * the decimal point are sent on as appended values, and deletions become backspaces or removal of
 * the last cue selection. Text changes only when the bound caption property changes, after
 * WireUpEvents has subscribed to it. PendingReplace decides whether the next key first discards
 * the previous selection.
 */
using System.Globalization;
using Weltezo.Menus;
using Weltezo.Menus.TextInput;

namespace Weltezo.Titan.Controllers.TextInput
{
    public class CommandTextInputInformation : BaseTextInputInformation
    {
        private readonly MenuCaption caption;
        private ActionParameter client;
        private string stringValue = string.Empty;

        private readonly CommandController Command;

        public CommandTextInputInformation(MenuCaption caption, CommandController command) : base(caption.TextInputMask, caption.TextInputReplaceExisting, caption.TextInputRevertToReplace)
        {
            this.caption = caption;
            Command = command;
        }


        public override void WireUpEvents()
        {
            client = caption.GetProperty(caption.TextInputBoundProperty);

            client.ValueChanged += OnValueChanged;
        }

        /// <summary>
        /// Copies the bound property into Text and puts the cursor at the end; the Text setter
        /// raises OnUpdated only when the string differs.
        /// </summary>
        private void OnValueChanged(object sender, System.EventArgs e)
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
            get => stringValue;
            set
            {
                if (stringValue != value)
                {
                    stringValue = value;
                    OnUpdated();
                }
            }
        }

        public override void InsertText(string insertText)
        {
            // Input that the mask rejects is ignored entirely, so PendingReplace stays set for the
            // next key.
            if (MaskRegex == null || MaskRegex.IsMatch(insertText))
            {
                if (PendingReplace)
                {
                    Command.RemoveLastCueSelection();
                }

                if(insertText == ".")
                {
                    Command.AppendStringAndPreview(".");
                }

                // A key that parses with the invariant culture, such as "5", is appended as the
                // float 5; keys that do not parse append nothing at this step.
                float PageOrPart = -1.0f;
                if(float.TryParse(insertText, NumberStyles.Any, CultureInfo.InvariantCulture, out PageOrPart) == true)
                {
                    Command.AppendFloat(PageOrPart);
                }

                PendingReplace = false;
            }
        }

        public override void ReplaceText(string replaceText)
        {
            // Setting PendingReplace first makes InsertText remove the last cue selection before
            // it appends the new value.
            PendingReplace = true;
            InsertText(replaceText);
        }

        public override void DeleteLeft()
        {
            // With a replace pending, the delete removes the whole last selection; otherwise it
            // sends a single backspace and restarts the replace timer.
            if (PendingReplace)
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
