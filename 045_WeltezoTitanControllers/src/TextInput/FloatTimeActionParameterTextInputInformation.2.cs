using System;
using System.Text.RegularExpressions;
using System.Linq;
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Menus.Property;
using Weltezo.Menus.TextInput;
using System.Collections.Generic;
using System.Globalization;

namespace Weltezo.Titan.Controllers.TextInput
{
    /// <summary>
    /// Used for FloatTime parameter text field binding.  Uses the TimeCodeDisplayMode
    /// to format the entered text.
    /// </summary>
    public class FloatTimeActionParameterTextInputInformation : BaseTextInputInformation, IActionParameterTextInputInformation
    {
        private string stringValue = String.Empty;
        private readonly MenuCaption caption;
        private ActionParameter client;
        private SettingsController settings;
        private Regex regexFormatter;

        /// <summary>
        /// Applied right to left, this takes up to two digits of seconds (with any decimal part),
        /// then up to two digits of minutes, and leaves the rest as hours. For example "12345.5"
        /// gives "1", "23", "45.5".
        /// </summary>
        private static string strFormatter = @"^(\d*)(\d{0,2})(\d{0,2}(?n:\.\d*)?)$";

		/// <summary>
		/// Without a mask from the caption, the default accepts digits with at most two colons and
		/// one decimal point.
		/// </summary>
		public FloatTimeActionParameterTextInputInformation(MenuCaption caption, SettingsController settings)
			: base(String.IsNullOrWhiteSpace(caption.TextInputMask) ? @"^\d*\:?\d*\:?\d*\.?\d*$" : caption.TextInputMask, caption.TextInputReplaceExisting, caption.TextInputRevertToReplace)
        {
            this.caption = caption;
            this.settings = settings;
			this.TimeCodeDisplayMode = settings.TimeCodeDisplayMode;

			settings.TimeCodeDisplayModeChanged += settings_TimeCodeDisplayModeChanged;

            this.regexFormatter = new Regex(strFormatter, RegexOptions.RightToLeft | RegexOptions.Compiled);
        }

        public string GetClientPropertyId()
        {
            if (this.client != null)
                return this.client.Id;

            return string.Empty; 
        }

        void settings_TimeCodeDisplayModeChanged(object sender, Handles.EventArgs<bool> e)
        {
            this.TimeCodeDisplayMode = e.Data;
        }

        public override void WireUpEvents()
        {
            client = caption.GetProperty(caption.TextInputBoundProperty);
            client.ValueChanged += ActionParameterTextInputInformation_ValueChanged;
            if (client is ITextInputControl)
            {
                ((ITextInputControl)client).RequestClearInputField += ActionParameterTextInputInformation_TextBoxClear;
            }

            // Fills the text from the current value once wiring is done, so the field does not
            // start empty.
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

        void ActionParameterTextInputInformation_ValueChanged(object sender, EventArgs e)
        {
			// Check to see if the user has typed anything.. If they have typed something, then the wheel
			//  will allready be updated, so don't update the text.
			ActionParameterChangedEventArgs args = e as ActionParameterChangedEventArgs;
			if (args != null)
			{
				// Changes made from this text input are skipped, so the typed text and cursor stay
				// as they are.
				if (args.Author.AuthorType != MenuPropertyAuthorTypes.TextInput)
				{
                    // A default time span first sets the text to "0", so the next assignment
                    // always raises an update even when the text was unchanged.
                    if (args.NewValue is AcwTimeSpan && ((AcwTimeSpan)args.NewValue).TimeType == AcwTimeSpan.AcwTimeSpanTypes.Default)
                        Text = "0";

					Text = client.Value.ToString();
				}
			}
        }

        void ActionParameterTextInputInformation_TextBoxClear(object sender, System.EventArgs e)
        {
            PendingReplace = true;
        }

        public override string Text
        {
            get
            {
                return stringValue;
            }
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
				// Build the string to parse.  Remove all the existing colons that were added for formatting.
				string tempText = Text.Replace(":", string.Empty);

				if (insertText == ".")
				{
					// Only allow one decimal point
					if (!PendingReplace && tempText.Contains("."))
						return;

					// During a pending replace a decimal point starts a new "0." value in place of
					// the old one.
					SetText(PendingReplace ? "0." : Text + ".");
				}
				else
				{
					// Only accept numbers
					int number = 0;
					if (!Int32.TryParse(insertText, out number))
						return;

					// Grab the decimal pointer, if there is one.
					int DecimalPtrPos = tempText.IndexOf(".");

					// Test to see if the user wants to enter a value > 99.
					if (!PendingReplace && DecimalPtrPos > 0)
					{
						// With two digits after the point and the cursor at the end, a trailing 0
						// is overwritten. Any other digit is refused, and only the replace state
						// is cleared.
						if (DecimalPtrPos == tempText.Length - 3 && CursorPos == Text.Length)
						{
							// If the last character is 0 then delete it, this counts as one character (ie. overriding existing, not paring the stack of chars)
							if (tempText.EndsWith("0"))
							{
								tempText = tempText.Remove(tempText.Length - 1);
							}
							else
							{
								PendingReplace = false;
								ResetReplaceTimer();
								OnUpdated();
								return;
							}
						}
					}

					// Test to see if the user wants to enter a decimal after a whole number of 10 or greater.
					if (tempText.EndsWith(".") && CursorPos == Text.Length)
					{
						// A 0 typed right after the point only extends the text, because a
						// formatted value would lose the trailing "0.".
						if (insertText == "0")
						{
							SetText(PendingReplace ? "0.0" : Text + "0");
						}
						else
						{
							// The "0" added after the digit keeps two decimal places. For example
							// "5." plus "3" gives "5.30".
							SetClientValue(PendingReplace ? insertText : tempText + insertText + "0");
						}
					}
					else
					{
						// Set the cursor position to be relitive to the text without colons.
						int CursorPosRelitive = CursorPos - (Text.Length - tempText.Length);

						// Make sure the cursor is not negative (due to on screen tooltip)
						CursorPosRelitive = CursorPosRelitive < 0 ? 0 : CursorPosRelitive;

						// If were in time code display mode, AND were not in pendingreplace,
						// AND the value would go past 23:59:59.98
						// then do not accept any more values
						if (TimeCodeDisplayMode == true && PendingReplace != true)
						{
							float result = 0;

							// In timecode mode the colon-free digits read as hhmmss.ff, so
							// anything above 235959.98 is past 23:59:59.98 and is refused.
							if (Single.TryParse(tempText.Insert(CursorPosRelitive, insertText), NumberStyles.Any, CultureInfo.InvariantCulture, out result)
								&& result > 235959.98f)
								return;
						}

						SetClientValue(PendingReplace ? insertText : tempText.Insert(CursorPosRelitive, insertText));
					}

				}
			}
			else
			{
				// Without a bound client the text is edited directly, with no formatting or range
				// check.
				SetText(PendingReplace ? insertText : Text.Insert(CursorPos, insertText));
			}
		}

		private void SetValueToDefault()
		{
			// An empty string sends the bound value to its default. The whole resulting text is
			// then selected so the next keypress replaces it.
			client.SetValue(
				string.Empty,
				new MenuPropertyAuthorCredentials(MenuPropertyAuthorTypes.TextInput),
				false
				);
			Text = client.Value.ToString();
			this.CursorPos = 0;
			this.SelectionLength = Text.Length;
		}

		public override void DeleteLeft()
		{
			base.DeleteLeft();
			if (Text == string.Empty)
			{
				if (client != null)
				{
					SetValueToDefault();
				}
			}
			else if (client != null && !string.IsNullOrEmpty(Text))
			{
				SetClientValue(Text);
			}
		}

		public override void DeleteRight()
		{
			base.DeleteRight();
			if (Text == string.Empty)
			{
				if (client != null)
				{
					SetValueToDefault();
				}
			}
			else if (client != null && !string.IsNullOrEmpty(Text))
			{
				SetClientValue(Text);
			}
		}

		/// <summary>
		/// Sets the clients value
		/// </summary>
		/// <param name="newText">The raw (unformatted) text</param>
		private void SetClientValue(string newText)
		{
			// Set the client's value. (Update the target)
			string formatedText = FormatText(newText);

			client.SetValue(
				formatedText,
				new MenuPropertyAuthorCredentials(MenuPropertyAuthorTypes.TextInput),
				false
				);

			// Show the formatted text
			SetText(formatedText);
		}

		/// <summary>
		/// Format the string, by splitting into hours minutes and seconds
		/// </summary>
		private string FormatText(string tempText)
		{
			if (TimeCodeDisplayMode)
			{
				// Remove all the formatting
				tempText = tempText.Replace(":", string.Empty);

				// Split out the non-empty capture groups of the regex and join them with colons.
				var captures = regexFormatter.Match(tempText).Groups.Cast<Group>().Where(capture => capture.Length > 0).Select(capture => capture.Value);
				// The first group is the whole match, so it is skipped. Empty groups were filtered
				// out, so short input gives fewer parts. For example "130" gives "1:30".
				return string.Join(":", captures.Skip(1));
			}
			else
			{
				return tempText;
			}
		}

		protected void SetText(string newText)
		{
			// The replace state and timer are reset only when the text actually changes.
			if (Text != newText)
			{
				PendingReplace = false;
				ResetReplaceTimer();
				Text = newText;
				CursorPos = Text.Length;
			}
		}

		public Boolean TimeCodeDisplayMode
		{
			get;
			set;
		}

		protected override int ReplaceTimeout
		{
			get { return 3000; }
		}

        /// <summary>
        /// Unsubscribes from the settings event, which would otherwise keep this object referenced.
        /// </summary>
        public override void Dispose()
        {
			settings.TimeCodeDisplayModeChanged -= settings_TimeCodeDisplayModeChanged;

            base.Dispose();
        }
    }
}
