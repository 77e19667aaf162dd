/*
 * Code-behind for a rotation control whose buttons work two ways: a tap steps the bound rotate
 * property 45 degrees clockwise, while a press followed by a drag past a small threshold sets the
 * angle directly from the pointer's direction relative to the press point. Mouse capture keeps
 * move and up events coming to the pressed button until it is released.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Weltezo.General.Utilities;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    /// <summary>
    /// Interaction logic for RotateAdjuster.xaml
    /// </summary>
    public partial class RotateAdjuster : UserControl
    {
        public RotateAdjuster()
        {
            InitializeComponent();
        }

        #region Dependency Propertys

        private static readonly DependencyProperty ControlViewModelProperty =
            DependencyProperty.Register("ControlViewModel",
                                        typeof(ElementRotatePropertyViewModel), typeof(RotateAdjuster),
                new UIPropertyMetadata(null));

        internal ElementRotatePropertyViewModel ControlViewModel
        {
            get { return (ElementRotatePropertyViewModel)GetValue(ControlViewModelProperty); }
            set { SetValue(ControlViewModelProperty, value); }
        }

        /// <summary>
        /// Non-null only between press and release; mouse moves are ignored while it is null.
        /// </summary>
        public static readonly DependencyProperty CapturedButtonProperty =
            DependencyProperty.Register("CapturedButton",
                                        typeof(ButtonBase), typeof(RotateAdjuster),
                new UIPropertyMetadata(null));

        public ButtonBase CapturedButton
        {
            get { return (ButtonBase)GetValue(CapturedButtonProperty); }
            set { SetValue(CapturedButtonProperty, value); }
        }

        private ButtonBase pressedButton;

        /// <summary>
        /// Pointer position relative to the button at press time; both the drag threshold and the
        /// angle are measured from it.
        /// </summary>
        public Point RangeEditMouseCaptureReferencePoint { get; set; }

        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode",
                                        typeof(InteractionMode), typeof(RotateAdjuster),
                new UIPropertyMetadata(InteractionMode.Unset));

        public InteractionMode Mode
        {
            get { return (InteractionMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        #endregion Dependency Propertys

        private void FunctionButton_MouseDown(object sender, RoutedEventArgs e)
        {
            Mode = InteractionMode.Click;

            var button = (ButtonBase)sender;
            pressedButton = button;
            // Capturing routes later move and up events to this button even when the pointer
            // leaves it.
            Mouse.Capture(button);
            RangeEditMouseCaptureReferencePoint = Mouse.GetPosition(button);
            CapturedButton = button;
        }

        private void FunctionButton_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only a press still in Click mode counts as a tap; once a drag has started, the
            // release just ends the gesture.
            if (pressedButton != null && pressedButton.IsPressed && Mode == InteractionMode.Click)
            {
                ControlViewModel.StepClockwise(45);
            }

            Mode = InteractionMode.Unset;
            CapturedButton = null;
            Mouse.Capture(null);
        }

        private void FunctionButton_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (this.CapturedButton is ButtonBase capturedButton)
            {
                var mousePosition = Mouse.GetPosition(capturedButton);
                var deltaX = mousePosition.X - RangeEditMouseCaptureReferencePoint.X;
                var deltaY = mousePosition.Y - RangeEditMouseCaptureReferencePoint.Y;

                if (Mode == InteractionMode.RangeValueEdit)
                {
                    //  Direct control of the angle when in edit mode.
                    var value = NumericExtensions.RadiansToDegrees((float)Math.Atan2(mousePosition.Y - this.RangeEditMouseCaptureReferencePoint.Y,
                        mousePosition.X - this.RangeEditMouseCaptureReferencePoint.X));
                    // Atan2 on WPF's downward Y axis increases clockwise from pointing right;
                    // adding 450 and taking the remainder shifts that by 90 while keeping the
                    // operand positive: straight up gives -90 + 450 = 360 → 0, right gives 90,
                    // down 180 and left 270, so 0 points up.
                    ControlViewModel.SetValue((value + 450) % 360, true, false);
                }
                else if (deltaX * deltaX > 4 || deltaY * deltaY > 4)
                {
                    Mode = InteractionMode.RangeValueEdit;
                }
            }
        }

        /// <summary>
        /// Unset between gestures, Click from the press until the drag threshold is crossed,
        /// RangeValueEdit while dragging.
        /// </summary>
        public enum InteractionMode
        {
            Unset,
            Click,
            RangeValueEdit
        }
    }
}
