/*
 * Code-behind for the blade view, which has an EdgeRotateControlViewModel, attached Rotation and
 * Selected properties, and an Orientation. Clicks that bubble up from child buttons run their
 * ButtonViewModel. UserDrag is set on the view model from preview mouse-down to preview mouse-up,
 * which holds off controller updates during a drag. Orientation follows the rendered aspect ratio.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Weltezo.Acw;
using Weltezo.Titan.Controllers;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.KeystoneControl
{
    using Controls = System.Windows.Controls;
    using Primitives = System.Windows.Controls.Primitives;
    using Media = System.Windows.Media;

    /// <summary>
    /// Interaction logic for BladeControl.xaml
    /// </summary>
    public partial class BladeControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The default is null, and the preview mouse handlers dereference it, so ViewModel must be
        /// set before pointer input arrives.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ViewModelProperty = System.Windows.DependencyProperty.Register("ViewModel", typeof(EdgeRotateControlViewModel), typeof(BladeControl), new System.Windows.UIPropertyMetadata(null));
        /// <summary>
        /// Attached properties, meant to be set on child elements, with defaults of 0.0 for
        /// Rotation and false for Selected.
        /// </summary>
        public static readonly System.Windows.DependencyProperty RotationProperty =
            System.Windows.DependencyProperty.RegisterAttached("Rotation", typeof(double), typeof(BladeControl), new System.Windows.UIPropertyMetadata(0.0));
        public static readonly System.Windows.DependencyProperty SelectedProperty =
            System.Windows.DependencyProperty.RegisterAttached("Selected", typeof(bool), typeof(BladeControl), new System.Windows.UIPropertyMetadata(false));
        /// <summary>
        /// Defaults to Horizontal and is recomputed on every render size change.
        /// </summary>
        public static readonly System.Windows.DependencyProperty OrientationProperty =
            System.Windows.DependencyProperty.Register("Orientation", typeof(Orientation), typeof(BladeControl), new System.Windows.PropertyMetadata(Orientation.Horizontal));

        public BladeControl()
        {
            InitializeComponent();            
            // Registered on the control itself, so it receives ButtonBase clicks that bubble up
            // from any descendant.
            this.AddHandler(ButtonBase.ClickEvent, new System.Windows.RoutedEventHandler(button_Click));            
        }

        public EdgeRotateControlViewModel ViewModel
        {
            get
            {
                return (EdgeRotateControlViewModel)GetValue(ViewModelProperty);
            }
            set
            {
                SetValue(ViewModelProperty, value);
            }
        }

        public static double GetRotation(System.Windows.DependencyObject obj)
        {
            return (double)obj.GetValue(RotationProperty);
        }

        public static void SetRotation(System.Windows.DependencyObject obj, double value)
        {
            obj.SetValue(RotationProperty, value);
        }

        public static bool GetSelected(System.Windows.DependencyObject obj)
        {
            return (bool)obj.GetValue(SelectedProperty);
        }

        public static void SetSelected(System.Windows.DependencyObject obj, bool value)
        {
            obj.SetValue(SelectedProperty, value);
        }

        public Orientation Orientation
        {
            get
            {
                return (Orientation)GetValue(OrientationProperty);
            }
            set
            {
                SetValue(OrientationProperty, value);
            }
        }

        protected void button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Acts only when the original source is a Button whose DataContext is a
            // ButtonViewModel, so other ButtonBase clicks are ignored. The event is not marked
            // handled.
            if (e.OriginalSource is System.Windows.Controls.Button && ((System.Windows.Controls.Button)e.OriginalSource).DataContext is ButtonViewModel)
            {
                ((ButtonViewModel)((System.Windows.Controls.Button)e.OriginalSource).DataContext).Click();
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {         
            // The tunnelling preview event sets the flag before child controls handle the press.
            this.ViewModel.UserDrag = true;
            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            this.ViewModel.UserDrag = false;
            base.OnPreviewMouseUp(e);
        }

        protected override void OnRenderSizeChanged(System.Windows.SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            
            // A control taller than it is wide becomes Vertical, while a square one stays
            // Horizontal. For example, width 100 and height 200 gives Vertical.
            if(sizeInfo.NewSize.Height > sizeInfo.NewSize.Width)
            {
                this.Orientation = Orientation.Vertical;
            }
            else
            {
                this.Orientation = Orientation.Horizontal;
            }
        }
    }    
}
