using System.Runtime.CompilerServices;
using System.ServiceModel.Channels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Screens.Touch.Controls.AttributeEditor.KeystoneControl;
using Weltezo.Screens.Touch.Controls.AttributeEditor.MediaServer.ImageControl;
using Weltezo.Menus;
using Point = System.Windows.Point;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.MediaServer.ImageControl
{
    /// <summary>
    /// A user control designed to control the aspect ratio of an image.
    /// </summary>
    public partial class ImageControl : UserControl
    {
        /// <summary>
        /// This is null until assigned. Every click and mouse handler dereferences it, so it must
        /// be set before the control receives input.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = 
            DependencyProperty.Register(
            "ViewModel", 
            typeof(ImageControlViewModel), 
            typeof(ImageControl), 
            new UIPropertyMetadata(null));
        /// <summary>
        /// OnRenderSizeChanged overwrites this, so a value set from outside lasts only until the
        /// next resize.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ImageControl), new PropertyMetadata(Orientation.Horizontal));

        public ImageControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the viewModel.
        /// </summary>
        public ImageControlViewModel ViewModel
        {
            get
            {
                return (ImageControlViewModel)GetValue(ViewModelProperty);
            }
            set
            {
                SetValue(ViewModelProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Orientation"/> the control will display in.
        /// </summary>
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

        #region Event handlers

        /// <summary>
        /// Handles the event of the user clicking on the reset button, locating the controls.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                // Reset locates the image controls rather than restoring a stored zoom.
                ViewModel.LocateControls();
            }
        }

        /// <summary>
        /// Handles the event of the user clicking on an aspect mode button.
        /// </summary>
        private void AspectModeButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // The mode comes from the button's Tag, which the XAML sets with x:Static. A button
            // without an enum Tag does nothing.
            if (button != null && button.Tag is MediaServerAspectMode)
            {
                ViewModel.AspectMode = (MediaServerAspectMode)button.Tag;
            }
        }

        /// <summary>
        /// Handles the event of the user clicking on an attribute editor button.
        /// </summary>
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // The Tag names the property to edit; "ImageZoom" in the XAML matches the Id given
                // to the zoom menu property. A Tag that is not a string passes null.
                ViewModel.EditAttributeProperty(button.Tag as string);
            }
        }

        /// <inheritdoc />
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // don't update the preset while the user is dragging the control
            ViewModel.UserDrag = true;
            // The preview event tunnels before child controls see the press, so the flag is set
            // before a slider drag starts.
            base.OnPreviewMouseDown(e);
        }

        /// <inheritdoc />
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            // The preview event reaches this control before its children, so the flag is cleared
            // on any release over the control, including over a slider.
            ViewModel.UserDrag = false;
            base.OnPreviewMouseUp(e);
        }

        /// <inheritdoc />
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // A size taller than it is wide switches to vertical. A square size stays horizontal.
            if (sizeInfo.NewSize.Height > sizeInfo.NewSize.Width)
            {
                Orientation = Orientation.Vertical;
            }
            else
            {
                Orientation = Orientation.Horizontal;                
            }
        }
        #endregion
    }
}
