/*
 * A soft-key menu view for context menus, capped at nine entries and not driven by the menu
 * system. It adds three dependency properties: a horizontal layout flag that can also arrive
 * through a layout action parameter, a menu stack that can be supplied by binding and is passed to
 * SetMenuStack whenever it changes, and a flag for hiding the menu name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("ContextMenuView")]
    public class ContextMenuView : SoftKeyMenuView
    {
        static ContextMenuView()
        {
            HorizontalDisplayProperty = DependencyProperty.Register("HorizontalDisplay", typeof(bool), typeof(ContextMenuView));
            // The change callback is what makes a bound stack take effect; without it a binding
            // would only store the value.
            BindableMenuStackProperty = DependencyProperty.Register("BindableMenuStack", typeof(MenuStack), typeof(ContextMenuView), new UIPropertyMetadata(null, BoundMenuStackChanged));
            HideMenuNameProperty = DependencyProperty.Register("HideMenuName", typeof(bool), typeof(ContextMenuView), new UIPropertyMetadata(false));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(ContextMenuView), new FrameworkPropertyMetadata(typeof(ContextMenuView)));
        }

        public ContextMenuView()
        {
            // The maximum number of entries for context menus should always be 9
            this.ViewModel.NumberOfItems = 9;
            this.UseMenuSystem = false;
        }

        protected override void ProcessPropertyChanged(ActionParameterChangedEventArgs e)
        {
            base.ProcessPropertyChanged(e);

            // The base handles its own parameters first; only the HorizontalDisplay id is copied
            // here, and its value is unboxed as bool, so a value of any other type throws
            // InvalidCastException.
            if (e.PropertyId == "HorizontalDisplay")
            {
                this.HorizontalDisplay = (bool)e.NewValue;
            }
        }

        public static readonly DependencyProperty HorizontalDisplayProperty;
        public bool HorizontalDisplay
        {
            get { return (bool)GetValue(HorizontalDisplayProperty); }
            set { SetValue(HorizontalDisplayProperty, value); }
        }

        public static readonly DependencyProperty BindableMenuStackProperty;
        public MenuStack BindableMenuStack
        {
            get { return (MenuStack)GetValue(BindableMenuStackProperty); }
            set { SetValue(BindableMenuStackProperty, value); }
        }

        /// <summary>
        /// A null new value is ignored, so clearing the binding keeps whatever stack was last set
        /// instead of emptying the view.
        /// </summary>
        public static void BoundMenuStackChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var newstack = args.NewValue as MenuStack;
            if (newstack != null)
            {
                var menuview = (ContextMenuView)sender;
                menuview.SetMenuStack(newstack);
            }
        }

        public static readonly DependencyProperty HideMenuNameProperty;
        public bool HideMenuName
        {
            get { return (bool)GetValue(HideMenuNameProperty); }
            set { SetValue(HideMenuNameProperty, value); }
        }
    }
}
