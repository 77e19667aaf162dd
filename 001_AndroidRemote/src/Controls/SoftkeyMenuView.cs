/*
 * Lays out one SoftkeyMenuButton per item of the current menu in a padded, centred linear layout,
 * optionally limited to one group. Properties supply the group, orientation, icon controller and
 * menu stack. Attaching a stack hooks MenuChanged, and each change re-syncs the buttons on the UI
 * thread. The sync reuses existing buttons by position, adds any that are missing and trims
 * extras. SelectItem lets the "SelectItem" menu action press an item by index.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Droid.Layout;
using Weltezo.Titan;
using Weltezo.Titan.Controllers;

namespace AndroidRemote.Controls
{
    public class SoftkeyMenuView : ScreenControl 
    {
        public const String ControlId = "softKeyMenu";

        protected ActionProvider actionProvider = new ActionProvider();

        private LinearLayout layout;

        private string groupId;

        private MenuStack menuStack;

        public SoftkeyMenuView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public SoftkeyMenuView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize();
        }

        void Initialize()
        {
            // All buttons live in this inner layout, so Orientation and the child-count logic
            // refer to it rather than to the control itself.
            this.layout = new LinearLayout(Context);
            this.layout.Orientation = Android.Widget.Orientation.Vertical;
            this.layout.SetGravity(GravityFlags.Center);
            this.layout.SetPadding(10, 10, 10, 10);

            this.AddView(this.layout);

            RegisterInterfaces();
        }

        private void RegisterInterfaces()
        {
            this.Provider.TryRegisterEvent("SoftKeyMenu.ButtonSelected");
        }

        protected ActionProvider Provider
        {
            get
            {
                return this.actionProvider;
            }
            set
            {
                if (this.actionProvider != null)
                {
                    this.actionProvider.Dispose();
                }

                this.actionProvider = value;
            }
        }
        

        public String GroupId
        {
            get
            {
                return groupId;
            }
            set
            {
                if (this.groupId != value)
                {
                    this.groupId = value;
                }
            }
        }

        public Android.Widget.Orientation Orientation
        {
            get
            {
                return this.layout.Orientation;
            }
            set
            {
                this.layout.Orientation = value;
            }
        }

        protected override void PropertiesChanged()
        {
            if (Properties != null)
            {
                // groupid
                string groupId;

                if (this.TryGetPropertyString("group", out groupId))
                {
                    this.GroupId = groupId;
                }

                string orientationString;

                if (this.TryGetPropertyString("orientation", out orientationString))
                {
                    // Enum.Parse needs an Orientation member name such as Horizontal or Vertical,
                    // matched case-sensitively, and throws for anything else.
                    this.Orientation = (Android.Widget.Orientation)Enum.Parse(typeof(Android.Widget.Orientation), orientationString);
                }

                // Read before MenuStack in this method, so buttons created by the stack assignment
                // receive the icon controller.
                if (this.Properties.ContainsKey("IconController"))
                {
                    this.IconController = this.Properties["IconController"].Value as IconController;
                }

                if (this.Properties.ContainsKey("MenuStack"))
                {
                    this.MenuStack = this.Properties["MenuStack"].Value as MenuStack;
                }
            }
        }

        public IconController IconController { get; set; }

        public MenuStack MenuStack
        {
            get
            {
                return this.menuStack;
            }

            set
            {
                if (this.menuStack != value)
                {
                    var oldStack = this.menuStack;
                    this.SetMenuStack(oldStack, value);
                }
            }
        }

		/// <summary>
		/// Both branches redraw. With a null stack, UpdateMenu finds no items and removes all
		/// buttons.
		/// </summary>
		protected virtual void SetMenuStack(MenuStack oldValue, MenuStack newValue)
        {
            if (oldValue != null)
            {
                oldValue.MenuChanged -= menu_MenuChanged;
            }

            this.menuStack = newValue;

            if (newValue != null)
            {
                newValue.MenuChanged += menu_MenuChanged;
                this.UpdateMenu();
            }
            else
            {
                this.UpdateMenu();
            }
        }

        void menu_MenuChanged(object sender, EventArgs e)
        {
            this.Post(() =>
                    {
                        this.UpdateMenu();
                    });
        }

        private void UpdateMenu()
        {

            // Skips all work once Dispose has set IsDisposed, which also covers updates posted
            // before disposal.
            if (!IsDisposed)
            {
                int itemCount = 0;

                if (this.MenuStack != null)
                {
                    // A null or blank GroupId shows every item; otherwise only items whose GroupId
                    // matches are shown. Each item must be an ActionMenuBase for the cast.
                    foreach (var item in this.MenuStack.CurrentMenu.Items.Where(i =>
                            (string.IsNullOrWhiteSpace(this.GroupId) || ((ActionMenuBase)i).GroupId == this.GroupId)))
                    {
                        SoftkeyMenuButton button = null;

                        // Positions beyond the current children get new buttons. Earlier positions
                        // reuse the existing button, whose Item setter redraws it in place.
                        // Example: with 3 children and 5 matching items, 3 buttons are reused and
                        // 2 are added.
                        if (itemCount >= this.layout.ChildCount)
                        {
                            button = new SoftkeyMenuButton(Context, null)
                            {
                                IconController = this.IconController
                            };
							
                            this.layout.AddView(button);
                        }
                        else
                        {
                            button = this.layout.GetChildAt(itemCount) as SoftkeyMenuButton;
                        }

                        button.Item = item;

                        itemCount++;
                    }
                }

                // Trims buttons left over from a longer menu, removing from the end. With 5
                // children and 2 items, three are removed.
                if (itemCount > 0)
                {
                    while (itemCount < this.layout.ChildCount)
                    {
                        this.layout.RemoveViewAt(this.layout.ChildCount - 1);
                    }
                }
                else
                {
                    this.layout.RemoveAllViews();
                }
            }
            
        }

        /// <summary>
        /// Exposed as the menu action "SelectItem" with an integer argument.
        /// </summary>
        [MenuAction("SelectItem", typeof(IntHandler))]
        public void ItemPress(int index)
        {
            this.SelectItem(index);
        }

        /// <summary>
        /// The index is into the current menu's VisibleItems, and selection passes an empty
        /// argument.
        /// </summary>
        public void SelectItem(int index)
        {
            this.MenuStack.CurrentMenu.VisibleItems[index].SelectItem(string.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            // Marks the view disposed first so that UpdateMenu does nothing, then clears the stack
            // to unhook MenuChanged.
            this.IsDisposed = true;
            this.MenuStack = null;

            base.Dispose(disposing);
        }
    }
}
