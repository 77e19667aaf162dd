using System;
using System.Windows.Forms;
using Weltezo.Menus.Keyboard;
using Weltezo.Menus.TextInput;

namespace Weltezo.Screens.Framework
{
    /// <summary>
    /// A text box fed from the console rather than from a keyboard: it shows the text, cursor and
    /// selection of its text input information and follows each update of it.
    /// </summary>
    public class HungryTextBox : TextBox, IFocusable
    {
        private BaseTextInputInformation textInputInfo;

        /// <summary>
        /// Raised when TextInputInfo is set to another value (or to null).
        /// </summary>
        public event EventHandler TextInputInfoChanged;

        public BaseTextInputInformation TextInputInfo
        {
            get { return textInputInfo; }
            set
            {
                if (textInputInfo != value)
                {
                    if (textInputInfo != null)
                    {
                        textInputInfo.Updated -= textInputInfo_Updated;
                    }
                    textInputInfo = value;
                    if (textInputInfo != null)
                    {
                        textInputInfo.Updated += textInputInfo_Updated;
                        ShowTextInput();
                    }
                    TextInputInfoChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private void textInputInfo_Updated(object sender, EventArgs e)
        {
            // Updates come from the console's input thread; the box changes on its own thread.
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke((Action)ShowTextInput);
            }
            else
            {
                ShowTextInput();
            }
        }

        /// <summary>
        /// Copies the text, cursor and selection of the text input information into the box.
        /// </summary>
        protected virtual void ShowTextInput()
        {
            BaseTextInputInformation info = textInputInfo;
            if (info != null)
            {
                Text = info.Text;
                SelectionStart = Math.Min(info.CursorPos, Text.Length);
                SelectionLength = Math.Min(info.SelectionLength, Text.Length - SelectionStart);
                Invalidate();
            }
        }
    }
}
