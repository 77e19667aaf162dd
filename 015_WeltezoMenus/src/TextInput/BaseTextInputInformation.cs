using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Weltezo.Menus.TextInput
{
    /// <summary>
    /// The state of a text box driven from the console: its text, cursor and selection, and
    /// whether the next typing replaces the whole text. Typed characters must match the mask (a
    /// regular expression for one character) when one is set.
    /// </summary>
    public class BaseTextInputInformation : IDisposable
    {
        private string text = string.Empty;
        private bool pendingReplace;
        private readonly bool revertToReplace;
        private Timer replaceTimer;

        public BaseTextInputInformation(string mask, bool replaceExisting, bool revertToReplace)
        {
            MaskRegex = string.IsNullOrEmpty(mask) ? null : new Regex(mask);
            pendingReplace = replaceExisting;
            this.revertToReplace = revertToReplace;
        }

        public event EventHandler Updated;

        public Regex MaskRegex { get; private set; }

        public virtual string Text
        {
            get { return text; }
            set { text = value ?? string.Empty; }
        }

        /// <summary>
        /// The text as the screens show it.
        /// </summary>
        public virtual string DisplayText
        {
            get { return Text; }
        }

        public int CursorPos { get; set; }

        public int SelectionLength { get; set; }

        /// <summary>
        /// The next typing replaces the whole text, which shows as selected.
        /// </summary>
        public virtual bool PendingReplace
        {
            get { return pendingReplace; }
            set
            {
                pendingReplace = value;
                UpdateSelectionLength();
                OnUpdated();
            }
        }

        protected void UpdateSelectionLength()
        {
            var length = Text.Length;
            if (pendingReplace)
            {
                CursorPos = 0;
                SelectionLength = length;
            }
            else
            {
                CursorPos = Math.Min(CursorPos, length);
                SelectionLength = Math.Min(SelectionLength, length - CursorPos);
            }
        }

        protected void OnUpdated()
        {
            Updated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Types <paramref name="insertText"/> at the cursor, over the selection; characters the mask refuses are dropped.
        /// </summary>
        public virtual void InsertText(string insertText)
        {
            var accepted = new string(insertText.Where(c => MaskRegex == null || MaskRegex.IsMatch(c.ToString())).ToArray());
            var current = pendingReplace ? string.Empty : Text;
            var start = pendingReplace ? 0 : CursorPos;
            var removed = pendingReplace ? 0 : SelectionLength;
            pendingReplace = false;
            Text = current.Substring(0, start) + accepted + current.Substring(start + removed);
            CursorPos = start + accepted.Length;
            SelectionLength = 0;
            OnUpdated();
        }

        /// <summary>
        /// Deletes the selection, or the character left of the cursor.
        /// </summary>
        public virtual void DeleteLeft()
        {
            var current = pendingReplace ? string.Empty : Text;
            pendingReplace = false;
            if (SelectionLength > 0)
            {
                current = current.Remove(CursorPos, SelectionLength);
            }
            else if (CursorPos > 0)
            {
                current = current.Remove(--CursorPos, 1);
            }
            Text = current;
            SelectionLength = 0;
            CursorPos = Math.Min(CursorPos, Text.Length);
            OnUpdated();
        }

        /// <summary>
        /// Deletes the selection, or the character right of the cursor.
        /// </summary>
        public virtual void DeleteRight()
        {
            var current = pendingReplace ? string.Empty : Text;
            pendingReplace = false;
            if (SelectionLength > 0)
            {
                current = current.Remove(CursorPos, SelectionLength);
            }
            else if (CursorPos < current.Length)
            {
                current = current.Remove(CursorPos, 1);
            }
            Text = current;
            SelectionLength = 0;
            CursorPos = Math.Min(CursorPos, Text.Length);
            OnUpdated();
        }

        /// <summary>
        /// Replaces the whole text with <paramref name="replaceText"/>, as typing in replace mode does.
        /// </summary>
        public virtual void ReplaceText(string replaceText)
        {
            pendingReplace = true;
            InsertText(replaceText);
        }

        /// <summary>
        /// Moves the cursor one character left, or to the start of the selection, and leaves replace mode.
        /// </summary>
        public virtual void MoveCursorLeft()
        {
            SetCursor(SelectionLength > 0 ? CursorPos : CursorPos - 1);
        }

        /// <summary>
        /// Moves the cursor one character right, or to the end of the selection, and leaves replace mode.
        /// </summary>
        public virtual void MoveCursorRight()
        {
            SetCursor(SelectionLength > 0 ? CursorPos + SelectionLength : CursorPos + 1);
        }

        public virtual void MoveCursorToStart()
        {
            SetCursor(0);
        }

        public virtual void MoveCursorToEnd()
        {
            SetCursor(Text.Length);
        }

        private void SetCursor(int position)
        {
            pendingReplace = false;
            CursorPos = Math.Max(0, Math.Min(position, Text.Length));
            SelectionLength = 0;
            OnUpdated();
        }

        /// <summary>
        /// The text box got the focus: a box that reverts to replace starts in replace mode.
        /// </summary>
        public virtual void OnFocus()
        {
            if (revertToReplace)
            {
                PendingReplace = true;
            }
        }

        /// <summary>
        /// Milliseconds without typing after which a box that reverts to replace goes back to replace mode.
        /// </summary>
        protected virtual int ReplaceTimeout
        {
            get { return 2000; }
        }

        /// <summary>
        /// Starts the wait for replace mode again, from now.
        /// </summary>
        protected void ResetReplaceTimer()
        {
            if (!revertToReplace)
            {
                return;
            }
            if (replaceTimer == null)
            {
                replaceTimer = new Timer(state => PendingReplace = true);
            }
            replaceTimer.Change(ReplaceTimeout, Timeout.Infinite);
        }

        public virtual void Clear()
        {
            Text = string.Empty;
            CursorPos = 0;
            SelectionLength = 0;
            pendingReplace = revertToReplace;
            OnUpdated();
        }

        public virtual void WireUpEvents()
        { }

        public virtual void UnWireEvents()
        { }

        public virtual void Dispose()
        {
            replaceTimer?.Dispose();
            replaceTimer = null;
        }
    }
}
