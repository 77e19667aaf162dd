/*
 * WPF control that hosts a colour picker. It carries its view model in a dependency property and
 * sets the model's UserDrag flag from mouse press to release, so SetHsi ignores outside colour
 * updates while the pointer is held.
 */
using System.Windows.Controls;
using Weltezo.General.WpfControlLibrary;
using System.Windows;
using Weltezo.Menus;
using System.Windows.Input;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.ColourPicker
{
    public class ColourPicker : Control
    {
        public static readonly DependencyProperty ColourControlViewModelProperty;
 
        static ColourPicker()
        {
            ColourControlViewModelProperty = DependencyProperty.Register(
                "ColourControlViewModel",
                typeof(ColourControlViewModel),
                typeof(ColourPicker),
                new PropertyMetadata(null));
            // Makes the control look up its default style by its own type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColourPicker), new FrameworkPropertyMetadata(typeof(ColourPicker)));
        }
 
        public ColourControlViewModel ColourControlViewModel
        {
            get
            {
                return (ColourControlViewModel)GetValue(ColourControlViewModelProperty);
            }
            set
            {
                SetValue(ColourControlViewModelProperty, value);
            }
        }

        /// <summary>
        /// Preview events tunnel down from the root, so the flag is set before child elements
        /// handle the press.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            this.ColourControlViewModel.UserDrag = true;
            base.OnPreviewMouseDown(e);
        }
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            this.ColourControlViewModel.UserDrag = false;
            base.OnPreviewMouseUp(e);
        }
    }
}
