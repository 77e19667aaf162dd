/*
 * Lists the menu debugger's messages: the constructor loads those already reported, then
 * subscribes to debugger events that clear the list on a new run or append each new message. Each
 * update goes through OnUiThread, which marshals it to the form's thread when needed.
 */
using System;
using System.Windows.Forms;
using Weltezo.Menus.Debugger.Issues;

namespace Weltezo.Menus.Debugger
{
    /// <summary>
    /// A window that lists the messages the menu debugger reports; a new debug run clears it.
    /// Closing it only hides it, so the panel can show it again.
    /// </summary>
    public class DebugWindow : Form
    {
        private readonly ListBox messages = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true };

        public DebugWindow()
        {
            Text = "Menu Debugger";
            Width = 800;
            Height = 400;
            Controls.Add(messages);
            // Messages reported before this window opened are shown first.
            foreach (MenuDebugMessage message in MenuDebugger.Messages)
                messages.Items.Add(Describe(message));

            MenuDebugger.DebugStarted += (s, e) => OnUiThread(() => messages.Items.Clear());
            MenuDebugger.NewDebugMessage += (s, e) => OnUiThread(() => messages.Items.Add(Describe(e.Message)));
        }

        private static string Describe(MenuDebugMessage message)
        {
            // Newlines in the trace become spaces so each message stays on one list row.
            return string.Format("{0} ({1}): {2} [{3}]", message.GetType().Name, message.LineNumber, message.Message, message.MenuTrace.Replace("\n", " "));
        }

        private void OnUiThread(MethodInvoker action)
        {
            // Debugger events can still arrive after the form is disposed; they are dropped here.
            if (IsDisposed)
                return;
            if (InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only a user close is cancelled; other reasons, such as application exit, still close
            // the form.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
