/*
 * Code-behind for the touch control that edits one attribute through a row of function buttons.
 * Pressing a button records the function, picks a mode from the view model's programmer state and,
 * for ranged functions, captures the mouse. Horizontal movement of more than 2 px switches the
 * press into live range editing. Releasing commits a selection or a removal from the programmer,
 * unless a drag was in progress, which has already written its values. Mode, EditFunction and
 * CapturedButton carry the press state from one handler to the next and are reset on every
 * release.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Weltezo.Titan.Controllers;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor.UniversalControl
{
    /// <summary>
    /// Interaction logic for UniversalAttributeControl.xaml
    /// </summary>
    public partial class UniversalAttributeControl : UserControl
    {
        /// <summary>
        /// Holds the view model that the UniversalAttributeControlViewModel binds in through its
        /// UserControlBindingProperty.
        /// </summary>
        public static readonly DependencyProperty ControlViewModelProperty = DependencyProperty.Register("ControlViewModel", typeof(UniversalAttributeControlViewModel), typeof(UniversalAttributeControl), new UIPropertyMetadata(null));
        /// <summary>
        /// A non-null value marks a ranged press whose drag is being tracked; the mouse-move
        /// handler does nothing while it is null.
        /// </summary>
        public static readonly DependencyProperty CapturedButtonProperty = DependencyProperty.Register("CapturedButton", typeof(ButtonBase), typeof(UniversalAttributeControl), new UIPropertyMetadata());

        /// <summary>
        /// Horizontal offset computed when a drag starts, so the slider visual can line up with the
        /// pointer.
        /// </summary>
        public static readonly DependencyProperty RangeEditSliderOffsetProperty = DependencyProperty.Register("RangeEditSliderOffset", typeof(double), typeof(UniversalAttributeControl), new UIPropertyMetadata(0.0));

        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(InteractionMode), typeof(UniversalAttributeControl), new UIPropertyMetadata(InteractionMode.Unset));
        public static readonly DependencyProperty EditFunctionProperty = DependencyProperty.Register("EditFunction", typeof(UniversalAttributeFunctionViewModel), typeof(UniversalAttributeControl), new UIPropertyMetadata(null));

        /// <summary>
        /// Pixel span that equals a value change of 1.0: a drag of 250 px adds 1.0 to the value,
        /// and 25 px adds 0.1.
        /// </summary>
        public const double SliderLength = 250.0;

        /// <summary>
        /// States of one press, stored in Mode; the release handler acts only on SelectFunction and
        /// RemoveFromProgrammer.
        /// </summary>
        public enum InteractionMode
        {
            Unset,
            SelectFunction,
            RemoveFromProgrammer,
            RangeValueEdit,
            DragList
        }

        public UniversalAttributeControl()
        {
            InitializeComponent();
        }


        public UniversalAttributeControlViewModel ControlViewModel
        {
            get { return (UniversalAttributeControlViewModel)GetValue(ControlViewModelProperty); }
            set { SetValue(ControlViewModelProperty, value); }
        }


        public ButtonBase CapturedButton
        {
            get { return (ButtonBase)GetValue(CapturedButtonProperty); }
            set { SetValue(CapturedButtonProperty, value); }
        }
        public double RangeEditSliderOffset
        {
            get { return (double)GetValue(RangeEditSliderOffsetProperty); }
            set { SetValue(RangeEditSliderOffsetProperty, value); }
        }
        /// <summary>
        /// Position, relative to the captured button, where the current drag is measured from; it
        /// is reset when range editing begins.
        /// </summary>
        public Point RangeEditMouseCaptureReferencePoint { get; set; }
        /// <summary>
        /// Function value at the moment of the press; each drag step adds to this value, so the
        /// change does not build up step by step.
        /// </summary>
        public  float RangeEditInitialValue { get; set; }
        public InteractionMode Mode
        {
            get { return (InteractionMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        public UniversalAttributeFunctionViewModel EditFunction
        {
            get { return (UniversalAttributeFunctionViewModel)GetValue(EditFunctionProperty); }
            set { SetValue(EditFunctionProperty, value); }
        }

        /// <summary>
        /// Starts a press. Buttons whose content is not a function view model, or whose Function is
        /// null, such as the Off/Frozen placeholder, are ignored.
        /// </summary>
        private void FunctionButton_MouseDown(object sender, RoutedEventArgs e)
        {
            var function = ((ButtonBase)sender).Content as UniversalAttributeFunctionViewModel;


            if (function != null && function.Function != null)
            {
                EditFunction = function;

                // Pressing the function that is already selected while the attribute is in any
                // programmer means the release takes it out of the programmer; any other press
                // selects the function.
                if(ControlViewModel.AnyProgrammer && (ControlViewModel.Attribute.SelectedFunction==function.Function))
                {
                    Mode = InteractionMode.RemoveFromProgrammer;
                }
                else
                {
                    Mode = InteractionMode.SelectFunction;

                }

                ButtonBase button = (ButtonBase)sender;
                // Kept so the release handler can check whether this button still reports itself
                // pressed.
                pressedButton = button;
                if (function.Function.HasRange)
                {
                    RangeEditInitialValue = function.Value;

                    // The mouse is captured only for ranged functions, so only they get move
                    // events for a drag.
                    Mouse.Capture(button);
                    RangeEditMouseCaptureReferencePoint = Mouse.GetPosition(button);

                    CapturedButton = button;
                }
            }

        }

        ButtonBase pressedButton;
        /// <summary>
        /// Ends a press. In RangeValueEdit mode no case matches, because the drag has already sent
        /// its values.
        /// </summary>
        private void FunctionButton_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if(pressedButton!=null && pressedButton.IsPressed)
            {
                switch (Mode)
                {
                    case InteractionMode.SelectFunction:
                        ControlViewModel.SetValue(EditFunction.Function.Id, EditFunction.Value);
                        break;

                    case InteractionMode.RemoveFromProgrammer:
                        ControlViewModel.SetProgrammer(false);
                        break;
                }
            }
            // Mode, the capture marker and the mouse capture are cleared on every release, whether
            // or not anything was committed.
            Mode = InteractionMode.Unset;

            CapturedButton = null;
            Mouse.Capture(null);
        }

        /// <summary>
        /// Tracks a ranged press. The first movement of more than 2 px turns it into a drag, and
        /// later moves map the pixel offset to a value.
        /// </summary>
        private void FunctionButton_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (CapturedButton != null)
            {
                Point current = Mouse.GetPosition(CapturedButton);
                double offset = current.X - RangeEditMouseCaptureReferencePoint.X;


                if (Mode == InteractionMode.RangeValueEdit)
                {
                    // Example: the initial value is 0.2 and the pointer is 50 px right of the
                    // reference point, so 0.2 + 50/250 = 0.4 is sent.
                    ControlViewModel.SetValue(EditFunction.Function.Id, (float)(RangeEditInitialValue + (offset / SliderLength)));

                }
                else if (offset * offset > 4.0)
                {
                    // The function is selected first if it is not selected yet, so the drag edits
                    // the function shown as active.
                    if (ControlViewModel.Attribute.SelectedFunction != EditFunction.Function)
                    {
                        ControlViewModel.SetValue(EditFunction.Function.Id, EditFunction.Value);
                    }

                    // The reference point is reset to the pointer, so the first drag step starts
                    // from zero offset and the value does not jump.
                    RangeEditMouseCaptureReferencePoint = current;
                    // Example: with the pointer at X=120 and an initial value of 0.4, the offset
                    // is 120 - 100 - 8 = 12.
                    RangeEditSliderOffset = current.X - RangeEditInitialValue * SliderLength - 8;

                    Mode = InteractionMode.RangeValueEdit;
                }
            }
        }
    }
}
