/*
 * Shows one prompt item of a MenuStack's current menu as text in a single padded TextView.
 * PropertiesChanged sets PromptId and the stack, and assigning a stack subscribes to MenuChanged
 * and runs a change pass at once. Every change pass is posted to the view's queue. There,
 * OnMenuChanged stops watching the previous prompt item, looks up the current menu's prompt for
 * PromptId and watches its ItemRePaint event; each repaint posts SetupPrompt, which copies the
 * item's text and icon key.
 */
using System;
using System.Collections.Generic;

using Weltezo.Menus;

using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;

using Weltezo.Screens.Droid;
using Weltezo.Screens.Droid.Layout;

namespace AndroidRemote.Controls
{
    public class PromptView : ScreenControl
    {
        public const string ControlId = "Prompt";
        TextView TextDisplay;

        public PromptView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public PromptView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Handlers are created once so the same instances can later be removed from
            // MenuChanged and ItemRePaint.
            this.menuChangedHandler = new EventHandler<MenuChangedEventArgs>(menu_MenuChanged);
            this.promptRePaintWatcher = new EventHandler(prompt_ItemRepaint);

            TextDisplay = new TextView(Context);
            TextDisplay.Text = string.Empty;
            TextDisplay.SetTextAppearance(Context, Resource.Style.Prompt);
            TextDisplay.Gravity = GravityFlags.CenterVertical;
            // 8 dip of left padding converted to pixels; at density 2 that is 16 px.
            TextDisplay.SetPadding((int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 8, this.Resources.DisplayMetrics), 0, 0, 0);

            AddView(TextDisplay);
        }

        #region Screen Control
        protected override void PropertiesChanged()
        {
            if (this.Properties != null)
            {
                // PromptId is read before MenuStack, so a change pass queued by the Stack setter
                // looks up the new id.
                if (this.Properties.ContainsKey("PromptId"))
                {
                    this.PromptId = this.Properties["PromptId"].Value as string;
                }

                if (this.Properties.ContainsKey("MenuStack"))
                {
                    this.Stack = this.Properties["MenuStack"].Value as MenuStack;
                }
            }
        }
        #endregion

        string promptId;

        public string PromptId
        {
            get
            {
                return promptId;
            }
            set
            {
                // Only stores the id; the shown prompt is resolved again only by the next change
                // pass.
                if (promptId != value)
                {
                    promptId = value;
                }
            }
        }

        /// <summary>
        /// Reaches the current menu's prompt for PromptId as a PagedActionMenuBase; with no stack
        /// the getter returns null and the setter does nothing.
        /// </summary>
        public string PromptPage
        {
            get
            {
                if (Stack != null)
                {
                    return ((PagedActionMenuBase)Stack.CurrentMenu.Prompt(this.PromptId)).Page;
                }
                return null;
            }
            set
            {
                if (Stack != null)
                {
                    ((PagedActionMenuBase)Stack.CurrentMenu.Prompt(this.PromptId)).Page = value;
                }
            }
        }

        public string PromptText
        {
            get
            {
                if (TextDisplay != null)
                {
                    return TextDisplay.Text;
                }
                return null;
            }
            set
            {
                if (TextDisplay != null)
                {
                    TextDisplay.Text = value;
                }
            }
        }

        public string IconName { get; set; }

        private void prompt_ItemRepaint(object changedPrompt, EventArgs e)
        {
            this.Post(new Action(() =>
            {
                SetupPrompt();
            }));
        }

        #region Menu Stack
        MenuStack menuStack;
        EventHandler<MenuChangedEventArgs> menuChangedHandler;

        EventHandler promptRePaintWatcher;
        MenuItem currentPromptItem = null;

        public MenuStack Stack
        {
            get { return menuStack; }
            set
            {
                if (menuStack != value)
                {
                    if (menuStack != null)
                    {
                        menuStack.MenuChanged -= menuChangedHandler;
                    }
                    menuStack = value;
                    if (menuStack != null)
                    {
                        menuStack.MenuChanged += menuChangedHandler;
                        // An immediate pass with empty arguments makes the view reflect the new
                        // stack without waiting for a change.
                        menu_MenuChanged(null, MenuChangedEventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// IsDisposed is checked before posting and again inside the posted action, since the view
        /// can be disposed between the two. An InvalidOperationException raised while posting is
        /// logged as a warning and that change is skipped.
        /// </summary>
        private void menu_MenuChanged(object sender, MenuChangedEventArgs e)
        {
            if (!this.IsDisposed)
            {
                try
                {
                    // Post the result instead
                    this.Post(() =>
                    {
                        // but only if the menu stack hasn't been killed in the meantime.
                        if (!this.IsDisposed)
                        {
                            this.OnMenuChanged(sender, e);
                        }
                    });
                }
                catch (InvalidOperationException ex)
                {
                    Weltezo.General.ExceptionHandling.ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Warning);
                }
            }
        }

        private void OnMenuChanged(object sender, MenuChangedEventArgs e)
        {
            // If we've been previously set up...
            if (this.currentPromptItem != null)
            {
                // stop watching it.
                var prompt = this.currentPromptItem;

                if (prompt.Caption.TextInputEnabled)
                {
                }

                if (this.promptRePaintWatcher != null)
                {
                    // Removing the handler before switching keeps the old item from repainting
                    // this view.
                    prompt.ItemRePaint -= promptRePaintWatcher;
                }

                currentPromptItem = null;
            }

            MenuItem promptItem = null;

            // Get the prompt for this page.
            if (Stack != null)
            {
                // A null result leaves no item watched and the text as it was.
                promptItem = Stack.CurrentMenu.Prompt(PromptId);
            }

            if (promptItem != null)
            {
                // And watch it for updates.
                promptItem.ItemRePaint += promptRePaintWatcher;
                this.currentPromptItem = promptItem;
                SetupPrompt();
            }
        }

        /// <summary>
        /// Does nothing without a watched item. The item's ToString becomes the shown text; the
        /// icon key is only stored in IconName.
        /// </summary>
        private void SetupPrompt()
        {
            if (this.currentPromptItem == null)
            {
                return;
            }

            // Set the text area.
            PromptText = this.currentPromptItem.ToString();
            this.IconName = this.currentPromptItem.Caption.Icon.Key;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Marked disposed first so posted menu changes skip their work. Clearing Stack removes
            // the MenuChanged handler, and the prompt item's ItemRePaint handler is removed next.
            this.IsDisposed = true;
            Stack = null;

            if (this.currentPromptItem != null)
            {
                this.currentPromptItem.ItemRePaint -= promptRePaintWatcher;
            }
            base.Dispose(disposing);
        }
    }
}
