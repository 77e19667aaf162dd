/*
 * Shows one menu prompt item in an entry label, under a header strip that holds the menu caption.
 * Assigning a MenuStack subscribes to its MenuChanged event. Each change is posted through an
 * AsyncOperation created on the constructing thread to OnMenuChanged. That method finds the item
 * for PromptId in the current menu, watches it for ItemRePaint, and posts SetupPrompt to copy its
 * text, alignment, input info, style and icon into the label. Layout properties arrive through
 * OnPropertiesChanged. Disposal drops both subscriptions, marshalling to the creating thread when
 * needed.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Screens.Framework;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Gdi;
using MenuItem = Weltezo.Menus.MenuItem;
using CustomControl.OrientAbleTextControls;
using System.ComponentModel;

namespace Weltezo.Screens.Gdi
{
    [LayoutControl("Prompt")]
    public class MainPrompt : ScreenControl
    {
        private bool showHeader = true;
        protected delegate void MenuChangeHandler(MenuChangedEventArgs eventArgs);
        /// <summary>
        /// Thread that ran the constructor; Dispose compares against it to decide whether to
        /// marshal the cleanup.
        /// </summary>
        private readonly int creatingThreadId;

        /// <summary>
        /// Every update to child controls goes through Post on this operation, so events raised on
        /// other threads reach the controls through the context captured at construction.
        /// </summary>
        private AsyncOperation uiContext;
        private MenuStack menu;
        private string promptId;
        private EventHandler<MenuChangedEventArgs> menuChangedHandler;
        private ContentAlignment labelTextAlignment;
        private EventHandler promptRePaintWatcher;
        private MenuItem currentPromptItem;
        private bool showMenuSearch = true;

        public MainPrompt()
        {
            creatingThreadId = Thread.CurrentThread.ManagedThreadId;
            // Must run on the thread that will own the control, because the operation captures
            // that thread's current synchronization context.
            uiContext = AsyncOperationManager.CreateOperation(null);
            InitializeComponent();
            // The handlers are kept in fields so that subscribing and unsubscribing use the same
            // delegates.
            this.promptRePaintWatcher = new EventHandler(this.prompt_ItemRepaint);
            this.menuChangedHandler = new EventHandler<MenuChangedEventArgs>(this.menu_MenuChanged);

            // When the child label invalidates a rectangle, the same rectangle is invalidated on
            // this control as well.
            prompt.Invalidated += new InvalidateEventHandler(prompt_Invalidated);
            prompt.DisplayStyle = DisplayStyles.Button;
        }
        
        void prompt_Invalidated(object sender, InvalidateEventArgs e)
        {
            Invalidate(e.InvalidRect);
        }
        
        /// <summary>
        /// Key passed to CurrentMenu.Prompt. Changing it only invalidates; the shown item is looked
        /// up again at the next menu change.
        /// </summary>
        public string PromptId
        {
            get { return promptId; }
            set
            {
                if (promptId != value)
                {
                    promptId = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The item resolved for PromptId must be a PagedActionMenuBase, or the cast throws. When
        /// no MenuStack is set, the getter returns null and the setter does nothing.
        /// </summary>
        public string PromptPage
        {
            get { return MenuStack != null ? ((PagedActionMenuBase)MenuStack.CurrentMenu.Prompt(PromptId)).Page : null; }
            set { if (MenuStack != null) ((PagedActionMenuBase)MenuStack.CurrentMenu.Prompt(PromptId)).Page = value; }
        }
        
        /// <summary>
        /// Moves the MenuChanged subscription from the old stack to the new one. On attach, the
        /// handler runs at once with empty args, so the prompt appears without waiting for a
        /// change.
        /// </summary>
        public MenuStack MenuStack
        {
            get { return menu; }
            set
            {
                if (menu != value)
                {
                    if (menu != null)
                    {
                        menu.MenuChanged -= menuChangedHandler;
                    }
                    menu = value;
                    if (menu != null)
                    {
                        menu.MenuChanged += menuChangedHandler;
                        menu_MenuChanged(null, MenuChangedEventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Keys that are absent leave the current values as they are. TextAlign is applied only
        /// when the string names a ContentAlignment member, for example "MiddleLeft"; any other
        /// text is ignored.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            if (Properties != null)
            {
                if (Properties.ContainsKey("PromptId"))
                {
                    PromptId = Properties["PromptId"].Value as string;
                }

                if (Properties.ContainsKey("MenuStack"))
                {
                    this.MenuStack = Properties["MenuStack"].Value as MenuStack;
                }

                bool hideHeader;
                if (TryGetPropertyBoolean("ShowHeader", out hideHeader))
                {
                    ShowHeader = hideHeader;
                }

                string align;
                if (TryGetPropertyString("TextAlign", out align)
                    && Enum.IsDefined(typeof(ContentAlignment), align))
                {
                    LabelTextAlignment = (ContentAlignment)Enum.Parse(typeof(ContentAlignment), align);
                }

                bool showSearchBox;
                if(TryGetPropertyBoolean("ShowLiveSearch", out showSearchBox))
                {
                    ShowMenuSearch = showSearchBox;
                }
            }
        }

        public bool ShowHeader
        {
            get
            {
                return showHeader;
            }

            set
            {
                if (showHeader != value)
                {
                    showHeader = value; 
                    UpdateHeaderVisibility();
                }
            }
        }

        /// <summary>
        /// The header is 11 pixels tall. Showing it moves the prompt to Top 12 and shrinks it by
        /// 11, and hiding it moves the prompt to Top 1 and grows it by 11, for example 74 to 85 and
        /// back. The heights stay paired only because ShowHeader calls this on an actual change.
        /// </summary>
        private void UpdateHeaderVisibility()
        {
            if (ShowHeader)
            {
                this.orientedTextLabel1.Visible = true;
                this.prompt.Top = 12;
                this.prompt.Height -= 11;
            }
            else
            {
                this.orientedTextLabel1.Visible = false;
                this.prompt.Top = 1;
                this.prompt.Height += 11;
                // With the header hidden, the label text is also forced to TopLeft.
                this.prompt.Label.TextAlign = ContentAlignment.TopLeft;
            }
        }

        /// <summary>
        /// The default value 0 is not a named ContentAlignment member, since TopLeft is 1.
        /// SetupPrompt treats 0 as "use the caption's own alignment".
        /// </summary>
        public ContentAlignment LabelTextAlignment
        {
            get { return labelTextAlignment; }
            set
            {
                if (labelTextAlignment != value)
                {
                    labelTextAlignment = value;
                }
            }
        }

        /// <summary>
        /// Read only in SetupPrompt, so a change shows at the next prompt update.
        /// </summary>
        public bool ShowMenuSearch
        {
            get { return showMenuSearch; }
            set
            {
                this.showMenuSearch = value;
            }
        }

        /// <summary>
        /// May be raised on any thread, so the work is posted. The args must be
        /// MenuChangedEventArgs for the cast to succeed. If Post throws InvalidOperationException,
        /// it is logged at Information level and that change is not applied.
        /// </summary>
        void menu_MenuChanged(object sender, EventArgs e)
        {
            try
            {
                this.uiContext.Post(delegate
                {
                    this.OnMenuChanged((MenuChangedEventArgs)e);
                }, null);
            }
            catch (InvalidOperationException x)
            {
                ExceptionManager.LogException(x, TraceEventType.Information);
            }
        }

        /// <summary>
        /// The old item is unhooked before the new one is looked up, so ItemRePaint from only one
        /// item at a time triggers updates. Null args count as a full refresh rather than items
        /// only.
        /// </summary>
        private void OnMenuChanged(MenuChangedEventArgs eventArgs)
        {
            if (currentPromptItem != null)
            {
                if (promptRePaintWatcher != null)
                {
                    currentPromptItem.ItemRePaint -= promptRePaintWatcher;
                }
                currentPromptItem = null;
            }
            MenuItem newPomp = null;
            if (MenuStack != null)
            {
                newPomp = MenuStack.CurrentMenu.Prompt(PromptId);
            }
            if (newPomp != null)
            {
                newPomp.ItemRePaint += promptRePaintWatcher;
                currentPromptItem = newPomp;

                BeginUpdatePrompt(newPomp, eventArgs != null ? eventArgs.RefreshItemsOnly : false);
            }
            else
            {
                prompt.Text = string.Empty;
                this.Invalidate(this.Bounds);
            }
            // The header caption is refreshed on every menu change, whether or not a prompt item
            // was found.
            this.OnCaptionChanged();
        }

        /// <summary>
        /// Steps run in order: text, then alignment, then input and style. Live search takes
        /// precedence and returns early, so Icon and IconAlignment keep the values from the
        /// previous prompt.
        /// </summary>
        private void SetupPrompt(MenuItem menuPrompt, bool refreshing)
        {
            prompt.Text = menuPrompt == null ? null : menuPrompt.ToString();

            if (LabelTextAlignment != default(ContentAlignment))
            {
                prompt.TextAlign = LabelTextAlignment;
            }
            else
            {
                // Converts the caption's alignment by its numeric value, so both enums must use
                // the same numbers.
                prompt.TextAlign = (ContentAlignment)menuPrompt.Caption.TextAlignment;
            }

            bool liveSearchEnabled = ShowMenuSearch && this.MenuStack != null && this.MenuStack.CurrentMenu.LiveSearchEnabled;
            if (liveSearchEnabled)
            {
                this.prompt.TextBox.TextInputInfo = menuPrompt.Caption.TextInputInfo;
                this.prompt.DisplayStyle = Menus.DisplayStyles.Search;
                return;
            }

            if (menuPrompt.Caption.TextInputEnabled)
            {
                this.prompt.TextBox.TextInputInfo = menuPrompt.Caption.TextInputInfo;
            }
            else
            {
                this.prompt.TextBox.TextInputInfo = null;
            }

            this.prompt.DisplayStyle = menuPrompt.DisplayStyle;  
            this.prompt.Icon = menuPrompt.Caption.Icon.Key;
            this.prompt.IconAlignment = (HorizontalAlignment)menuPrompt.Caption.Icon.Alignment;

        }
        
        /// <summary>
        /// The sender is the item that asked to repaint. It is shown again as a refresh.
        /// </summary>
        private void prompt_ItemRepaint(object changedPrompt, EventArgs e)
        {
            BeginUpdatePrompt((MenuItem)changedPrompt, true);
        }

        /// <summary>
        /// Setup and the invalidation of the prompt area are posted together, so the repaint
        /// follows the new content.
        /// </summary>
        protected void BeginUpdatePrompt(MenuItem newPrompt, bool refreshing)
        {
            this.uiContext.Post(delegate
            {
                this.SetupPrompt(newPrompt, refreshing);
                this.Invalidate(prompt.Bounds);
            }, null);
        }

        /// <summary>
        /// Uses the current menu name when there is no MenuCaption or it has no Caption, and
        /// otherwise uses CaptionText. A null result leaves the header text unchanged.
        /// </summary>
        protected override void OnCaptionChanged()
        {
            var caption = this.MenuCaption?.Caption == null ? this.MenuStack?.CurrentMenuName : this.MenuCaption?.CaptionText;
            if (caption != null)
            {
                this.uiContext.Post(delegate(object value)
                {
                    this.orientedTextLabel1.Text = (string)value;
                }, caption);
            }
        }
        
        /// <summary>
        /// Invoke is used only when the handle exists and the call comes from a thread other than
        /// the creator. Otherwise cleanup runs directly.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.InvokeRequired && this.IsHandleCreated && Thread.CurrentThread.ManagedThreadId != creatingThreadId)
            {
                this.Invoke(new BooleanHandler(this.ThreadSafeDispose), new object[] {disposing});
                return;
            }
            
            this.ThreadSafeDispose(disposing);
        }

        private void ThreadSafeDispose(bool disposing)
        {
            if (currentPromptItem != null)
            {
                if (promptRePaintWatcher != null)
                {
                    currentPromptItem.ItemRePaint -= promptRePaintWatcher;
                }
                currentPromptItem = null;
            }

            // Going through the setter also removes the MenuChanged subscription.
            this.MenuStack = null;

            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        
        #region Designer Code
        
        private IContainer components;
        private OrientedTextLabel orientedTextLabel1;
        private EntryLabel prompt;

        /// <summary>
        /// The header is 140x11 at the top and the prompt is 140x74 at y=12, so together they fill
        /// the control's 86-pixel height.
        /// </summary>
        private void InitializeComponent()
        {
            this.orientedTextLabel1 = new CustomControl.OrientAbleTextControls.OrientedTextLabel();
            this.prompt = new EntryLabel();
            this.SuspendLayout();
            // 
            // orientedTextLabel1
            // 
            this.orientedTextLabel1.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.orientedTextLabel1.BackColor = System.Drawing.Color.Black;
            this.orientedTextLabel1.DrawBorder = false;
            this.orientedTextLabel1.Font = this.Font;
            this.orientedTextLabel1.ForeColor = System.Drawing.Color.White;
            this.orientedTextLabel1.Location = new System.Drawing.Point(0, 0);
            this.orientedTextLabel1.Margin = new Padding(0);
            this.orientedTextLabel1.Name = "orientedTextLabel1";
            this.orientedTextLabel1.RotationAngle = 0D;
            this.orientedTextLabel1.Size = new System.Drawing.Size(140, 11);
            this.orientedTextLabel1.TabIndex = 0;
            this.orientedTextLabel1.Text = "Weltezo Pearl Expert";
            this.orientedTextLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.orientedTextLabel1.TextDirection = CustomControl.OrientAbleTextControls.Direction.None;
            this.orientedTextLabel1.TextOrientation = CustomControl.OrientAbleTextControls.Orientation.Horizontal;
            // 
            // prompt
            // 
            this.prompt.Anchor = (AnchorStyles)((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
            this.prompt.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.prompt.DisplayStyle = Weltezo.Menus.DisplayStyles.Gray;
            this.prompt.Highlight = false;
            this.prompt.Icon = null;
            this.prompt.IconAlignment = HorizontalAlignment.Left;
            this.prompt.Location = new System.Drawing.Point(0, 12);
            this.prompt.Margin = new Padding(0);
            this.prompt.Name = "prompt";
            this.prompt.Size = new System.Drawing.Size(140, 74);
            this.prompt.TabIndex = 1;
            // 
            // MainPrompt
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.prompt);
            this.Controls.Add(this.orientedTextLabel1);
            this.Margin = new Padding(0, 0, 0, 1);
            this.Name = "MainPrompt";
            this.Size = new System.Drawing.Size(140, 86);
            this.Font = new Font("Arial", 6.75f);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
