/*
 * Edits a numeric or time-code value held in a bound caption property, keeping a local Text that
 * mirrors it and writing each accepted edit back as a User-authored value. After WireUpEvents
 * attaches the client, keystrokes are checked: only one decimal point, at most two decimals, and
 * in time-code mode nothing above 235959.98. Accepted edits are reformatted with colons by
 * FormatText and written through SetClientValue. Changes made by other authors come back into Text
 * through the ValueChanged handler. With no client wired, InsertText edits only Text;
 * TimeCodeDisplayMode follows the settings controller until Dispose unsubscribes.
 */
using System;
using System.Globalization;
using System.Linq;
using re = System.Text.RegularExpressions;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Menus.TextInput;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Titan.Controllers.TextInput
{
    public class FloatTimeActionParameterTextInputInformation : BaseTextInputInformation, IActionParameterTextInputInformation
    {
        /// <summary>
        /// Matched right to left, this splits a colon-free number from the end. The third group
        /// takes up to two digits plus any fraction, the second group the next two digits, and the
        /// first group the rest. For "12345.6" the groups are "1", "23" and "45.6".
        /// </summary>
        private static string strFormatter = @"^(\d*)(\d{0,2})(\d{0,2}(?n:\.\d*)?)$";

        private readonly MenuCaption caption;
        private ActionParameter client;
        private re.Regex regexFormatter;
        private SettingsController settings;
        private string stringValue = string.Empty;

        /// <summary>
        /// When the caption gives no mask, the default allows digits with up to two colons and one
        /// decimal point, such as "1:23:45.6".
        /// </summary>
        public FloatTimeActionParameterTextInputInformation(MenuCaption caption, SettingsController settings)
            : base(string.IsNullOrWhiteSpace(caption.TextInputMask) ? @"^\d*\:?\d*\:?\d*\.?\d*$" : caption.TextInputMask,
                   caption.TextInputReplaceExisting,
                   caption.TextInputRevertToReplace)
        {
            this.caption = caption;
            this.settings = settings;

            TimeCodeDisplayMode = settings.TimeCodeDisplayMode;
            settings.TimeCodeDisplayModeChanged += settings_TimeCodeDisplayModeChanged;

            // RightToLeft is what makes the two-digit groups fill from the least significant end.
            regexFormatter = new re.Regex(strFormatter, re.RegexOptions.Compiled | re.RegexOptions.RightToLeft);
        }

        /// <summary>
        /// Returns an empty string when no client is wired.
        /// </summary>
        public string GetClientPropertyId()
        {
            if (client != null)
            {
                return client.Id;
            }

            return string.Empty;
        }

        private void settings_TimeCodeDisplayModeChanged(object sender, EventArgs<bool> e)
        {
            TimeCodeDisplayMode = e.Data;
        }

        public override void WireUpEvents()
        {
            client = caption.GetProperty(caption.TextInputBoundProperty);

            client.ValueChanged += ActionParameterTextInputInformation_ValueChanged;
            if (client is ITextInputControl)
            {
                ((ITextInputControl)client).RequestClearInputField += ActionParameterTextInputInformation_TextBoxClear;
            }
            Text = client.Value.ToString();
        }

        public override void UnWireEvents()
        {
            if (client != null)
            {
                client.ValueChanged -= ActionParameterTextInputInformation_ValueChanged;
                if (client is ITextInputControl)
                {
                    ((ITextInputControl)client).RequestClearInputField -= ActionParameterTextInputInformation_TextBoxClear;
                }
                client = null;
            }
        }

        private void ActionParameterTextInputInformation_ValueChanged(object sender, EventArgs e)
        {
            // Don't update is the author is the user.
            var args = e as ActionParameterChangedEventArgs;
            // SetClientValue writes with User credentials, so skipping User-authored changes here
            // stops that echo from overwriting Text during typing.
            if (args != null && args.Author.AuthorType != MenuPropertyAuthorTypes.User)
            {
                // If time is null then just equal 0.
                if (args.NewValue is AcwTimeSpan && ((AcwTimeSpan)args.NewValue).TimeType == AcwTimeUsage.Default)
                {
                    Text = "0";
                }

                Text = client.Value.ToString();
            }
        }

        /// <summary>
        /// This will empty the TextBox so that the next press of the number keys will replace the content.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ActionParameterTextInputInformation_TextBoxClear(object sender, EventArgs e)
        {
            // The clear request does not erase Text; it only sets PendingReplace so the next digit
            // or point starts a fresh value.
            PendingReplace = true;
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
            if (client != null)
            {
                // Colons are for display only, so the cursor and decimal checks work on the
                // colon-free form.
                string tempText = Text.Replace(":", string.Empty);
                if (insertText == ".")
                {
                    // A second decimal point is ignored unless a replace is pending, in which case
                    // the value starts over as "0.".
                    if (!PendingReplace)
                    {
                        if (tempText.Contains("."))
                        {
                            return;
                        }
                    }
                    SetText(PendingReplace ? "0." : Text + ".");
                    return;
                }

                int addValue = 0;
                if (!int.TryParse(insertText, out addValue))
                {
                    return;
                }
                var decimalIndex = tempText.IndexOf(".");
                // With no replace pending, further digits are refused when there is a point,
                // exactly two digits follow it and the cursor is at the end. For "12.34" the point
                // is at index 2 and 5 - 3 = 2. The refused key still restarts the replace timer
                // and raises OnUpdated.
                if (!PendingReplace
                    && decimalIndex > 0
                    && decimalIndex == tempText.Length - 3
                    && CursorPos == Text.Length)
                {
                    PendingReplace = false;
                    ResetReplaceTimer();
                    OnUpdated();
                    return;
                }

                // Maps the cursor from Text to tempText by subtracting the number of removed
                // colons. For "1:23:45" with the cursor at 7 this gives 7 - 2 = 5. The result is
                // clamped so it is never negative.
                int cursorPosition = CursorPos - (Text.Length - tempText.Length);
                cursorPosition = cursorPosition < 0 ? 0 : cursorPosition;
                if (TimeCodeDisplayMode && !PendingReplace)
                {
                    float newValue = 0;
                    // In time-code mode, a result above 235959.98 is rejected. Appending "9" to
                    // "23595" gives 235959 and is kept; appending one more digit gives 2359599 and
                    // is refused.
                    if (float.TryParse(tempText.Insert(cursorPosition, insertText), NumberStyles.Any, CultureInfo.InvariantCulture, out newValue) && newValue > 235959.980f)
                    {
                        return;
                    }
                }

                // A pending replace discards the old value, so the single key becomes the whole
                // new value.
                SetClientValue(PendingReplace ? insertText : tempText.Insert(cursorPosition, insertText));
            }
            else
            {
                SetText(PendingReplace ? insertText : Text.Insert(CursorPos, insertText));
            }
        }

        private void SetValueToDefault()
        {
            // Writes an empty string as a User edit, then shows whatever the property turns that
            // into with all of it selected, so the next key replaces it.
            client.SetValue(string.Empty, new MenuPropertyAuthorCredentials(MenuPropertyAuthorTypes.User), false);
            Text = client.Value.ToString();
            CursorPos = 0;
            SelectionLength = Text.Length;
        }

        public override void DeleteLeft()
        {
            // After the base class edits Text, an emptied field resets the property and a
            // non-empty one is reformatted and written back.
            base.DeleteLeft();
            if (Text == string.Empty)
            {
                if (client != null)
                {
                    SetValueToDefault();
                }
            }
            else
            {
                if (client != null)
                {
                    if (!string.IsNullOrEmpty(Text))
                    {
                        SetClientValue(Text);
                    }
                }
            }
        }

        public override void DeleteRight()
        {
            // Same follow-up as DeleteLeft, for deletions to the right of the cursor.
            base.DeleteRight();
            if (Text == string.Empty)
            {
                if (client != null)
                {
                    SetValueToDefault();
                }
            }
            else
            {
                if (client != null)
                {
                    if (!string.IsNullOrEmpty(Text))
                    {
                        SetClientValue(Text);
                    }
                }
            }
        }

        private void SetClientValue(string newText)
        {
            string tempText = FormatText(newText);
            // The ValueChanged handler ignores this User-authored write, so SetText below is what
            // actually updates Text.
            client.SetValue(tempText, new MenuPropertyAuthorCredentials(MenuPropertyAuthorTypes.User), false);
            SetText(tempText);
        }

        private string FormatText(string tempText)
        {
            if (TimeCodeDisplayMode)
            {
                // Remove any uses of the : symbol.
                tempText = tempText.Replace(":", string.Empty);
                // Match the new string against the regex mask that formats the time nicely.
                // We then convert the capture groups into a string.
                // Then we skip the first empty result in the match collection to remove unneeded '::' characters.
                var match = regexFormatter.Match(tempText);
                // Group 0 is the whole match, and Skip(1) drops it after empty groups are filtered
                // out. "1234" gives "1234", "12", "34" and joins to "12:34". "45" gives "45" twice
                // and returns "45".
                var matchCollection = match.Groups.Cast<re.Group>().Where(capture => capture.Length > 0).Select(capture => capture.Value);
                return string.Join(":", matchCollection.Skip(1));
            }

            return tempText;
        }

        protected void SetText(string newText)
        {
            // A pending replace forces the update even when the text is unchanged, so the pending
            // flag and replace timer are always cleared; the cursor then moves to the end.
            if (PendingReplace || Text != newText)
            {
                PendingReplace = false;
                ResetReplaceTimer();
                Text = newText;
                CursorPos = Text.Length;
            }
        }

        public bool TimeCodeDisplayMode { get; set; }

        /// <summary>
        /// Overrides the base class replace timeout with 3000.
        /// </summary>
        protected override int ReplaceTimeout
        {
            get { return 3000; }
        }

        public override void Dispose()
        {
            // Unsubscribing here removes the settings controller's reference to this instance.
            settings.TimeCodeDisplayModeChanged -= settings_TimeCodeDisplayModeChanged;

            base.Dispose();
        }
    }
}
