/*
 * Code-behind for the keystone editing control. Clicks from any Button inside the control bubble
 * up to one handler, which calls Click on that button's ButtonViewModel data context. Mouse
 * presses and releases switch the view model's UserDrag flag on and off. Each resize picks
 * Orientation from the new aspect ratio.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.KeystoneControl
{
    /// <summary>
    /// Interaction logic for KeystoneControl.xaml
    /// </summary>
    public partial class KeystoneControl : UserControl
    {
        /// <summary>
        /// Attached rather than a normal property, so GetSelected and SetSelected can read and
        /// write it on any DependencyObject; it defaults to false.
        /// </summary>
        public static readonly DependencyProperty SelectedProperty =
            DependencyProperty.RegisterAttached("Selected", typeof(bool), typeof(KeystoneControl),
                new UIPropertyMetadata(false));

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(KeystoneControl),
                new PropertyMetadata(Orientation.Horizontal));

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(QuadControlViewModel), typeof(KeystoneControl),
                new UIPropertyMetadata(null));

        public KeystoneControl()
        {
            InitializeComponent();
            // The handler is registered on the control itself, so a single handler catches
            // ButtonBase.ClickEvent as it bubbles up from every button in the tree, with no
            // per-button wiring.
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(button_Click));
        }

        public static bool GetSelected(DependencyObject obj)
        {
            return (bool)obj.GetValue(SelectedProperty);
        }

        public static void SetSelected(DependencyObject obj, bool value)
        {
            obj.SetValue(SelectedProperty, value);
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public QuadControlViewModel ViewModel
        {
            get { return (QuadControlViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        protected void button_Click(object sender, RoutedEventArgs e)
        {
            // Only a plain Button whose DataContext is a ButtonViewModel is acted on; any other
            // click source passes through untouched.
            if (e.OriginalSource is Button button)
            {
                var viewhModel = button.DataContext as ButtonViewModel;
                if (viewhModel != null)
                {
                    viewhModel.Click();
                }
            }
        }

        /// <summary>
        /// Preview events run before child elements handle the press, so UserDrag is set even when
        /// a child then handles the event. ViewModel must be assigned before the first press or
        /// release.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            ViewModel.UserDrag = true;
            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            ViewModel.UserDrag = false; 
            base.OnPreviewMouseUp(e);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Only a size strictly taller than wide gives Vertical. A square such as 400x400, or a
            // wider size such as 400x300, gives Horizontal.
            if(sizeInfo.NewSize.Height > sizeInfo.NewSize.Width)
            {
                Orientation = Orientation.Vertical;
            }
            else
            {
                Orientation = Orientation.Horizontal;
            }
        }
    }
}
