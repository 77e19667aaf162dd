using System.Windows;
using System.Windows.Controls;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.Intensity
{
    /// <summary>
    /// Encapsulates an editor control for a dimmer fixture attribute.
    /// </summary>
    public partial class IntensityControl : UserControl
    {
        /// <summary>
        /// This is null until assigned, and each button handler calls into it directly.
        /// </summary>
        public static readonly DependencyProperty IntensityViewModelProperty = DependencyProperty.Register(
            "IntensityViewModel",
            typeof(IntensityControlViewModel),
            typeof(IntensityControl),
            new PropertyMetadata(null));

        public IntensityControl()
        {
            InitializeComponent();
        }

        public IntensityControlViewModel IntensityViewModel
        {
            get
            {
                return (IntensityControlViewModel)GetValue(IntensityViewModelProperty);
            }
            set
            {
                SetValue(IntensityViewModelProperty, value);
            }
        }

        /// <summary>
        /// Handles the click event from the 'Full' button.
        /// </summary>
        private void fullSelect_Click(object sender, RoutedEventArgs e)
        {
            // Full and Off write the dimmer directly, while the ±5 buttons go through the Level
            // slider instead.
            IntensityViewModel.Full();
        }

        /// <summary>
        /// Handles the click event from the '+5' button.
        /// </summary>
        private void plus5Select_Click(object sender, RoutedEventArgs e)
        {
            // 0.05 is five percent of the 0 to 1 scaled range; for example, 0.40 becomes 0.45.
            IntensityViewModel.Increment(0.05f);
        }

        /// <summary>
        /// Handles the click event from the '-5' button.        
        /// </summary>
        private void minus5Select_Click(object sender, RoutedEventArgs e)
        {
            IntensityViewModel.Increment(-0.05f);
        }

        /// <summary>
        /// Handles the click event from the 'Off' button.        
        /// </summary>
        private void offSelect_Click(object sender, RoutedEventArgs e)
        {
            IntensityViewModel.Off();
        }

        /// <summary>
        /// Handles the click event form the 'Locate' button.
        /// </summary>
        private void locateSelect_Click(object sender, RoutedEventArgs e)
        {
            IntensityViewModel.Locate();
        }
    }
}
