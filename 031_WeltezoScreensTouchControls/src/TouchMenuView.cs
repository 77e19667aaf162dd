/*
 * A touch menu control that makes its view model its DataContext and turns three routed commands
 * into menu actions. The select command runs a menu item's SelectItem or toggles an option item's
 * page. The two on/off commands force a boolean menu property to true or false with User
 * credentials. All of this goes through one static InvokeQueue, and Dispose disposes the view
 * model and clears the property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Layout.Wpf;

namespace Weltezo.Screens.Touch.Controls
{
    public class TouchMenuView : Control, IDisposable
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(WindowTouchMenuViewModel), typeof(TouchMenuView), new UIPropertyMetadata(null, ViewModelChanged));
        /// <summary>
        /// Static, so every TouchMenuView instance uses this one queue.
        /// </summary>
        private static readonly InvokeQueue menuItemSelectQueue = new InvokeQueue();
        public static RoutedUICommand SelectMenuItem = new RoutedUICommand("Select Menu Item", "SelectMenuItem", typeof(TouchMenuView));
        public static RoutedUICommand SetOnMenuItemProperty = new RoutedUICommand("Set On Menu Item Property", "SetOnMenuItemProperty", typeof(TouchMenuView));
        /// <summary>
        /// Its command name is "ForceOffMenuItem", not the field's name.
        /// </summary>
        public static RoutedUICommand SetOffMenuItemProperty = new RoutedUICommand("Set Off Menu Item Property", "ForceOffMenuItem", typeof(TouchMenuView));

        public TouchMenuView()
        {
            this.CommandBindings.Add(new CommandBinding(SelectMenuItem, SelectMenuItemExecuted));
            this.CommandBindings.Add(new CommandBinding(SetOnMenuItemProperty, SetOnMenuItemPropertyExecuted));
            this.CommandBindings.Add(new CommandBinding(SetOffMenuItemProperty, SetOffMenuItemPropertyExecuted));

            // The control's dispatcher is registered only when the global exception manager is a
            // WindowsExceptionManager.
            if (ExceptionManager.Manager is WindowsExceptionManager)
            {
                ((WindowsExceptionManager)ExceptionManager.Manager).Register(this.Dispatcher);
            }
        }

        public void Dispose()
        {
            // Clearing ViewModel leaves DataContext pointing at the disposed model, since
            // ViewModelChanged ignores null.
            if (ViewModel != null)
            {
                ViewModel.Dispose();
                ViewModel = null;
            }
        }

        public WindowTouchMenuViewModel ViewModel
        {
            get
            {
                return (WindowTouchMenuViewModel)GetValue(ViewModelProperty);
            }

            set
            {
                SetValue(ViewModelProperty, value);
            }
        }

        private static void ViewModelChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Any other value, null included, leaves DataContext unchanged.
            if (args.NewValue is WindowTouchMenuViewModel)
            {
                ((TouchMenuView)sender).DataContext = (WindowTouchMenuViewModel)args.NewValue;
            }
        }

        private void SelectMenuItemExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            MenuItemViewModel mi = e.Parameter as MenuItemViewModel;
            if (mi != null)
            {
                //Not enabled equals vacant.
                if (!mi.IsVacant)
                {
                    menuItemSelectQueue.Invoke(new VoidHandler(mi.SelectItem));
                }
            }
            else
            {
                // Toggle-option items take a separate path, and the command flips their item page.
                MenuItemToggleOptionViewModel optionsMi = e.Parameter as MenuItemToggleOptionViewModel;
                if (optionsMi != null)
                {
                    menuItemSelectQueue.Invoke(new VoidHandler(optionsMi.ToggleItemPage));
                }
            }
        }

        private void SetOnMenuItemPropertyExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            MenuItemOnOffViewModel mi = e.Parameter as MenuItemOnOffViewModel;
            if (mi != null)
            {
                // Acts only when the context property is a MenuProperty<bool>. A missing Info or
                // any other property type does nothing.
                MenuProperty<bool> menuProperty = mi.Info?.ContextProperty as MenuProperty<bool>;
                if (menuProperty != null)
                {
                    SetOnOffMenuProperty(menuProperty, true);
                }
            }
        }
        private void SetOffMenuItemPropertyExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            MenuItemOnOffViewModel mi = e.Parameter as MenuItemOnOffViewModel;
            if (mi != null)
            {
                MenuProperty<bool> menuProperty = mi.Info?.ContextProperty as MenuProperty<bool>;
                if (menuProperty != null)
                {
                    SetOnOffMenuProperty(menuProperty, false);
                }
            }
        }

        /// <summary>
        /// Queued on the same shared queue as selections, and written with User credentials.
        /// </summary>
        private void SetOnOffMenuProperty(MenuProperty<bool> menuProperty, bool value)
        {
            menuItemSelectQueue.Invoke(() =>
            {
                //This force changes the property
                menuProperty.SetValue(value, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.User, menuProperty.ForceChange());
            });
        }
    }
}
