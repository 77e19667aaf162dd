using System;

namespace Weltezo.Menus.TextInput
{
    /// <summary>
    /// The text input that the console's keyboard edits: that of the menu entered last (its first
    /// prompt or item that shows one), until the menu is left or the caption page changes.
    /// <see cref="TextInputInfoUpdated"/> fires when it changes and when its text does.
    /// </summary>
    public class TextEditor
    {
        private static readonly TextEditor instance = new TextEditor();
        private BaseTextInputInformation textInputInfo;
        private bool applicationFocused = true;

        public static TextEditor Instance
        {
            get { return instance; }
        }

        public event EventHandler TextInputInfoUpdated;

        public BaseTextInputInformation TextInputInfo
        {
            get { return textInputInfo; }
        }

        /// <summary>
        /// A text input is edited and the application has the focus.
        /// </summary>
        public bool TextEntryFocused
        {
            get { return applicationFocused && textInputInfo != null; }
        }

        public bool ApplicationFocused
        {
            get { return applicationFocused; }
            set { applicationFocused = value; }
        }

        /// <summary>
        /// The id of the property that the edited text input is bound to, or null.
        /// </summary>
        public string CurrentTextProperty()
        {
            return (textInputInfo as IActionParameterTextInputInformation)?.GetClientPropertyId();
        }

        public void Edit(BaseTextInputInformation info)
        {
            if (textInputInfo == info)
            {
                return;
            }
            if (textInputInfo != null)
            {
                textInputInfo.Updated -= TextInputInfo_Updated;
            }
            textInputInfo = info;
            if (info != null)
            {
                info.Updated += TextInputInfo_Updated;
            }
            OnTextInputInfoUpdated();
        }

        /// <summary>
        /// Stops editing <paramref name="info"/> if it is the edited text input.
        /// </summary>
        public void EndEdit(BaseTextInputInformation info)
        {
            if (textInputInfo == info)
            {
                Edit(null);
            }
        }

        private void TextInputInfo_Updated(object sender, EventArgs e)
        {
            OnTextInputInfoUpdated();
        }

        private void OnTextInputInfoUpdated()
        {
            TextInputInfoUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
