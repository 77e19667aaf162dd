/*
 * Code-behind that forwards the position editor's button clicks and pointer presses to the
 * PositionControlViewModel held in a dependency property. It also switches the view model's
 * orientation to match the control's shape.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Weltezo.Titan.Controllers;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.Position
{
    /// <summary>
    /// Interaction logic for PositionControl.xaml
    /// </summary>
    public partial class PositionControl : UserControl
    {
        /// <summary>
        /// Being a dependency property, the view model can be the target of a XAML binding. Every
        /// handler below uses it without a null check, so it must be set before the control is
        /// clicked, pressed or resized.
        /// </summary>
        public static readonly DependencyProperty PositionViewModelProperty =
                DependencyProperty.Register("PositionViewModel", typeof(PositionControlViewModel), typeof(PositionControl));

        public PositionControl()
        {
            InitializeComponent();

        }

        public PositionControlViewModel PositionViewModel
        {
            get { return (PositionControlViewModel)GetValue(PositionViewModelProperty); }
            set { SetValue(PositionViewModelProperty, value); }
        }

        private void locateSelect_Click(object sender, RoutedEventArgs e)
        {
            PositionViewModel.Locate();
        }

        private void alignSelect_Click(object sender, RoutedEventArgs e)
        {
            PositionViewModel.Align();
        }

        private void flipSelect_Click(object sender, RoutedEventArgs e)
        {
            PositionViewModel.Flip();
        }


        /// <summary>
        /// Preview events tunnel down before child elements handle the press, so UserDrag is raised
        /// before the inner editor reacts and is cleared on release.
        /// </summary>
        protected void positionEdit_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            PositionViewModel.UserDrag = true;
        }

        protected void positionEdit_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            PositionViewModel.UserDrag = false;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // A size taller than wide gives Vertical. A square or wider size gives Horizontal,
            // e.g. 300 by 300 gives Horizontal and 300 wide by 400 tall gives Vertical.
            if (sizeInfo.NewSize.Height> sizeInfo.NewSize.Width)
            {
                PositionViewModel.Orientation = Orientation.Vertical;
            } else
            {
                PositionViewModel.Orientation = Orientation.Horizontal;
            }


        }
    }
}
