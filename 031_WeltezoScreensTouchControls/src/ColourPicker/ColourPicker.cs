/*
 * A skinnable WPF colour picker, registered with the layout system as "ColourPicker", that keeps
 * its Colour in step with a menu action parameter whose id is "AcwColourProperty". A local colour
 * change is written into that parameter with the Owner author. A parameter change from any other
 * author is moved to the UI thread and copied into Colour, so the control's own writes, if echoed
 * back, are not reapplied. Releasing the mouse on the template part PART_HueSaturationPane, or
 * running SelectSystemColour with a brush, fires the "ColourPicker.ColourSelected" event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls.ColourPicker
{
    using Weltezo.Acw;
    using Weltezo.General.WpfControlLibrary;
    using Weltezo.Menus;
    using Weltezo.Screens.Layout.Wpf;
    using Weltezo.Menus.Providers;
    using Weltezo.Screens.Layout;
    using System.Windows.Input;

    [LayoutControl("ColourPicker")]
    public class ColourPicker : SkinableScreenControl
    {
        /// <summary>
        /// Points the default style key at this type, so the theme style defined for ColourPicker
        /// is used instead of the base control's.
        /// </summary>
        static ColourPicker()
        {
            // Override the wpf properties.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColourPicker), new FrameworkPropertyMetadata(typeof(ColourPicker)));
        }

        public ColourPicker()
            : base()
        {
            // Registers the event name that OnMouseUp and SelectSystemColourExecuted fire later.
            this.Provider.TryRegisterEvent("ColourPicker.ColourSelected");

            this.CommandBindings.Add(new
            CommandBinding(SelectSystemColour,
                 this.SelectSystemColourExecuted));
        }

        /// <summary>
        /// Shared routed command. Elements inside the control can raise it with a SolidColorBrush
        /// as parameter, and the binding added in the constructor handles it.
        /// </summary>
        public static RoutedUICommand SelectSystemColour = new RoutedUICommand("Select System Colour", "SelectSystemColour", typeof(ColourPicker));

        protected ActionProvider actionProvider = new ActionProvider();

        protected ActionProvider Provider
        {
            get { return actionProvider; }
            // Disposes the previous provider before the new one is stored, so handlers attached to
            // it are released.
            set
            {
                if (actionProvider != null)
                {
                    // Make sure we tidy up any old handlers.
                    actionProvider.Dispose();
                }
                actionProvider = value;
            }
        }

        public Color Colour
        {
            get { return (Color)GetValue(ColourProperty); }
            set { SetValue(ColourProperty, value); }
        }

        /// <summary>
        /// Defaults to black, and every change runs OnColourChanged.
        /// </summary>
        public static readonly DependencyProperty ColourProperty =
           DependencyProperty.Register("Colour", typeof(Color),
            typeof(ColourPicker), new FrameworkPropertyMetadata
                (Colors.Black, new PropertyChangedCallback(OnColourChanged)));


        private static void OnColourChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColourPicker colourPicker = (ColourPicker)d;
            var oldValue = (Color)e.OldValue;
            var newValue = colourPicker.Colour;
            colourPicker.OnColourChanged(oldValue, newValue);
        }

        protected virtual void OnColourChanged(Color oldColour, Color newColour)
        {
            ActionParameter param;
            if (this.Properties.TryGetValue(ColourPickerMenuPropertyId, out param))
            {
                // Passes the components in A, R, G, B order.
                param.SetValue(new AcwColour(newColour.A, newColour.R, newColour.G, newColour.B), Menus.Property.MenuPropertyAuthorCredentials.Owner, false);
            }
        }

        private delegate void ActionParamHandler(ActionParameterChangedEventArgs e);

        public const string ColourPickerMenuPropertyId = "AcwColourProperty";

        protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
        {

            // Change notifications can arrive on another thread. The call is re-queued on the
            // control's dispatcher through ActionParamHandler and the current call returns, so the
            // code below only runs on the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new ActionParamHandler(OnPropertyChanged), e);
                return;
            }
            base.OnPropertyChanged(e);

            if (e != null)
            {
                // We have to check just to make sure this property is not already showing the style for this field.
                if (e.Author != Menus.Property.MenuPropertyAuthorCredentials.Owner && e.Parameter.Id == ColourPickerMenuPropertyId)
                {
                    var value = e.Parameter;
                    //  If we don't have an initial value, pass in white to the value parameter (so that it can be overridden by another value).
                    if (value != null)
                    {
                        AcwColour colour = value.Value as AcwColour;
                        if (colour != null)
                        {
                            this.Colour = colour.ToWpfColour();
                        }
                        else
                        {
                            // Just default the colour.
                            colour = new AcwColour(0xFF, 0xFF, 0xFF, 0xFF);
                            // Any value that is not an AcwColour, null included, is replaced in
                            // the parameter with opaque white (all four components 0xFF), and
                            // Colour follows it.
                            value.Value = colour;
                            this.Colour = colour.ToWpfColour();
                        }
                    }
                }
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            var element = e.OriginalSource as FrameworkElement;
            if (element != null)
            {
                // Only a release whose original source is the element named PART_HueSaturationPane
                // counts as a selection; releases elsewhere fire nothing.
                if (element.Name.Equals("PART_HueSaturationPane"))
                {
                    ContextExecutor.BeginFireEvent("ColourPicker.ColourSelected");
                }
            }
        }

        protected void SelectSystemColourExecuted(object sender,
                                ExecutedRoutedEventArgs args)
        {
            // A command without a parameter, or with one that is not a SolidColorBrush, is
            // ignored.
            if (args.Parameter == null)
            {
                return;
            }
            var brush = args.Parameter as SolidColorBrush;
            if (brush != null)
            {
                // Setting Colour writes the new colour into the menu parameter through
                // OnColourChanged before the selection event is fired.
                this.Colour = brush.Color;
                ContextExecutor.BeginFireEvent("ColourPicker.ColourSelected");
            }
        }
    }
}
