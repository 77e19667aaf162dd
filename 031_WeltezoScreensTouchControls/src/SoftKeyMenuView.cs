/*
 * A menu view that either drives the current menu through the script executor or leaves selection
 * to the base MenuView. When UseMenuSystem is on, SetMenuStack registers this view's SelectItem
 * and GetMenuItemHeight under Menu.<stack id>.CurrentMenu. Button presses then fire
 * SoftKeyMenu.ButtonSelected with the item index instead of selecting directly. If a non-virtual
 * SelectItem script already exists under that name, the view turns UseMenuSystem off and flags it,
 * so the next stack change switches it back on. Provider property changes are marshalled to the
 * dispatcher and applied to the view model or the title bar.
 */
using Weltezo.General.ExceptionHandling;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using System;
using System.Windows;
using System.Windows.Input;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControlAttribute("SoftKeyMenuView")]
    [MenuProviderAttribute("Menu.Primary.CurrentMenu")]
    public class SoftKeyMenuView : MenuView
    {
        /// <summary>
        /// Defaults to Visible. It changes when the TitleBarVisibility provider property parses as
        /// a Visibility.
        /// </summary>
        public static readonly DependencyProperty TitleBarVisibilityProperty = DependencyProperty.Register("TitleBarVisibility", typeof(Visibility), typeof(SoftKeyMenuView), new PropertyMetadata(Visibility.Visible));

        protected ActionProvider actionProvider = new ActionProvider();
        /// <summary>
        /// When false, SetMenuStack skips action registration and SelectMenuItemExecuted uses the
        /// base handler.
        /// </summary>
        private bool useMenuSystem = true;
        /// <summary>
        /// Set only when SetMenuStack found an overriding script, so the next stack change can
        /// restore the menu system. A subclass that turns UseMenuSystem off itself leaves this
        /// false.
        /// </summary>
        private bool menuOverridden = false;

        static SoftKeyMenuView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SoftKeyMenuView), new FrameworkPropertyMetadata(typeof(SoftKeyMenuView)));
        }

        public SoftKeyMenuView()
        {
        }

        /// <summary>
        /// Detaching the stack deregisters the CurrentMenu actions, and setting Provider to null
        /// disposes the provider. base.Dispose runs even if either step throws.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                SetMenuStack(null);
                Provider = null;
            }
            finally
            {
                base.Dispose();
            }
        }

        /// <summary>
        /// Registers the button event only when a script executor exists.
        /// </summary>
        protected override void RegisterInterfaces()
        {
            ActionProvider provider = Provider;
            IScriptExecutor executor = ProviderBase.Executor;
            if (executor != null)
            {
                provider.TryRegisterEvent("SoftKeyMenu.ButtonSelected");
            }
        }

        /// <summary>
        /// Replacing the provider disposes the old one. Assigning null disposes it and leaves none.
        /// </summary>
        public ActionProvider Provider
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

        protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
        {
            try
            {
                // Calls from other threads are queued onto the dispatcher with the same arguments,
                // so ProcessPropertyChanged runs on the UI thread. Exceptions on either path are
                // logged, not rethrown.
                if (this.Dispatcher.CheckAccess())
                {
                    base.OnPropertyChanged(e);
                    ProcessPropertyChanged(e);
                }
                else
                {
                    base.Dispatcher.BeginInvoke(new OnPropertyChangedHandler(this.OnPropertyChanged), e);
                }
            }
            catch (Exception x)
            {
                ExceptionManager.LogException(x, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// NewValue must already have the right type: a bool for MenuButtonsLabelled, an int for
        /// MenuButtonHeight, a string for TitleBarVisibility. A wrong type throws on the cast and
        /// is logged by OnPropertyChanged. Unknown ids are ignored.
        /// </summary>
        protected virtual void ProcessPropertyChanged(ActionParameterChangedEventArgs e)
        {
            Visibility parsedValue;
            switch (e.PropertyId)
            {
                case "MenuButtonsLabelled":
                    ViewModel.AreMenuButtonsLabelled = (bool)e.NewValue;
                    break;
                case "MenuButtonHeight":
                    ViewModel.MenuButtonHeight = (int)e.NewValue;
                    break;
                case "TitleBarVisibility":
                    // A string that names no Visibility, such as "Shown", leaves the title bar
                    // unchanged. "Collapsed" hides it.
                    if (Enum.TryParse((string)e.NewValue, out parsedValue))
                    {
                        TitleBarVisibility = parsedValue;
                    }
                    break;
            }
        }

        protected override void SetMenuStack(MenuStack menuStack)
        {
            // Menu is updated even when the stack is unchanged or there is no view model.
            Menu = menuStack?.MenuSystem;

            if (ViewModel != null)
            {
                // Setting the same stack again changes nothing further.
                if (ViewModel.Stack != menuStack)
                {
                    if (ViewModel.Stack != null && UseMenuSystem == true)
                    {
                        // Removes the old stack's actions, but only when this view had registered
                        // them, that is, with UseMenuSystem on.
                        ViewModel.Stack.Executor.DeRegisterAction($"Menu.{ViewModel.Stack.Id}.CurrentMenu.SelectItem");
                        ViewModel.Stack.Executor.DeRegisterAction($"Menu.{ViewModel.Stack.Id}.CurrentMenu.GetMenuItemHeight");
                    }

                    // Undoes an earlier override so the new stack is checked afresh.
                    if (this.menuOverridden)
                    {
                        UseMenuSystem = true;
                        this.menuOverridden = false;
                    }

                    // After this call, ViewModel.Stack is the new stack, or null when detaching.
                    ViewModel.SetMenuStacks(menuStack, Menu?.TouchStack);

                    if (ViewModel.Stack != null && UseMenuSystem == true)
                    {
                        //Check for menu overrides
                        var commandName = $"Menu.{ViewModel.Stack.Id}.CurrentMenu";
                        var selectItem = ViewModel.Stack.Executor.TryGetScript(commandName + ".SelectItem");
                        // A missing or virtual SelectItem script leaves the name free for this
                        // view's MenuAction methods. For a stack with id Primary, the name is
                        // Menu.Primary.CurrentMenu.
                        if (selectItem == null || selectItem.IsVirtual())
                        {
                            ViewModel.Stack.Executor.RegisterActions(this, commandName);
                        }
                        else
                        {
                            //Someone has overridden the CurrentMenu commands (Generally the KeyboardTest), so make sure they control the keypad actions
                            UseMenuSystem = false;
                            this.menuOverridden = true;
                        }
                    }
                }
            }
        }

        protected bool UseMenuSystem
        {
            get
            {
                return this.useMenuSystem;
            }
            set
            {
                this.useMenuSystem = value;
            }
        }

        public Visibility TitleBarVisibility
        {
            get
            {
                return (Visibility)GetValue(TitleBarVisibilityProperty);
            }
            set
            {
                SetValue(TitleBarVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Parameters other than MenuItemViewModel are ignored. In menu-system mode the selection
        /// is queued on the MenuView queue and becomes a SoftKeyMenu.ButtonSelected event that
        /// carries the item's Index.
        /// </summary>
        public override void SelectMenuItemExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var menuItemViewModel = e.Parameter as MenuItemViewModel;

            if (menuItemViewModel != null)
            {
                if (UseMenuSystem)
                {
                    MenuView.menuItemSelectQueue.Invoke(() =>
                    {
                        ContextExecutor.BeginFireEvent("SoftKeyMenu.ButtonSelected", new ActionParameter("Index", menuItemViewModel.Index));
                    });
                }
                else
                {
                    base.SelectMenuItemExecuted(sender, e);
                }
            }
        }

        /// <summary>
        /// Registered as the SelectItem action. Exceptions from the view model are logged, not
        /// passed back to the caller.
        /// </summary>
        [MenuActionAttribute("SelectItem", typeof(Action<int>))]
        public void SelectItem(int index)
        {
            try
            {
                ViewModel.SelectItem(index);
            }
            catch (Exception x)
            {
                ExceptionManager.LogException(x, System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Registered as the GetMenuItemHeight action. Returns the view model's MenuButtonHeight,
        /// which ProcessPropertyChanged sets.
        /// </summary>
        [MenuActionAttribute("GetMenuItemHeight")]
        public double GetMenuItemHeight()
        {
            return ViewModel.MenuButtonHeight;
        }
    }
}
