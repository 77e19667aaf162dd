/*
 * A soft-key menu view driven by a menu stack bound through a dependency property rather than by
 * the shared menu system. When BindableMenuStack receives a MenuStack, the change callback passes
 * it to SetMenuStack. The constructor switches the menu system off, so button presses go to the
 * base menu handling.
 */
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControlAttribute("DropDownMenuView")]
    public class DropDownMenuView : SoftKeyMenuView
    {
        public static readonly DependencyProperty BindableMenuStackProperty = DependencyProperty.Register("BindableMenuStack", typeof(MenuStack), typeof(DropDownMenuView), new UIPropertyMetadata(null, BoundMenuStackChanged));
        static DropDownMenuView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownMenuView), new FrameworkPropertyMetadata(typeof(DropDownMenuView)));
        }

        public DropDownMenuView()
        {
            // Sets the inherited view model's UnlimitedItems flag once, before any stack is bound.
            ViewModel.UnlimitedItems = true;

            // With this false, SetMenuStack neither registers nor deregisters the CurrentMenu
            // actions, and SelectMenuItemExecuted falls back to the base handler.
            UseMenuSystem = false;
        }

        public MenuStack BindableMenuStack
        {
            get { return (MenuStack)GetValue(BindableMenuStackProperty); }
            set { SetValue(BindableMenuStackProperty, value); }
        }

        public static void BoundMenuStackChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // A null value is ignored, so clearing the binding leaves the previous stack in place.
            if (args.NewValue is MenuStack menuStackProvider)
            {
                ((DropDownMenuView)sender).SetMenuStack(menuStackProvider);
            }
        }
    }
}
