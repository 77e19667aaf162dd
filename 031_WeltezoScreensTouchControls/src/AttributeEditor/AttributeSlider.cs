/*
 * A slider that shows a label and a value string, both of which can be filled from one combined
 * DisplayString. Setting DisplayString runs a change callback that splits the text on a newline
 * into DisplayLabel and DisplayValue. DisplayLabel and DisplayValue can also be set directly.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weltezo.Screens.Touch.Controls.AttributeEditor
{
    public class AttributeSlider : Slider
    {
        public static readonly DependencyProperty DisplayLabelProperty = DependencyProperty.Register(
            "DisplayLabel",
            typeof (string),
            typeof (AttributeSlider),
            new UIPropertyMetadata(string.Empty));

        public string DisplayLabel
        {
            get { return (string) this.GetValue(DisplayLabelProperty); }
            set { this.SetValue(DisplayLabelProperty, value); }
        }

        public static readonly DependencyProperty DisplayValueProperty = DependencyProperty.Register(
            "DisplayValue",
            typeof (string),
            typeof (AttributeSlider),
            new UIPropertyMetadata(string.Empty));

        public string DisplayValue
        {
            get { return (string) this.GetValue(DisplayValueProperty); }
            set { this.SetValue(DisplayValueProperty, value); }
        }

        public static readonly DependencyProperty DisplayStringProperty = DependencyProperty.Register(
            "DisplayString",
            typeof (string),
            typeof (AttributeSlider),
            new UIPropertyMetadata(string.Empty, UpdateLabelAndValueDisplayString));

        public string DisplayString
        {
            get { return (string) this.GetValue(DisplayStringProperty); }
            set { this.SetValue(DisplayStringProperty, value); }
        }

        /// <summary>
        /// Change callback for DisplayString. "Media\nSelection" gives the label "Media" and the
        /// value "Selection". With no newline, only the label changes and DisplayValue keeps its
        /// previous text. Text after a second newline is dropped. A null new value leaves both
        /// properties untouched.
        /// </summary>
        private static void UpdateLabelAndValueDisplayString(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            AttributeSlider slider = depObj as AttributeSlider;
            if (slider != null && e.NewValue != null)
            {
                string[] bits = (e.NewValue as string).Split('\n');
                slider.DisplayLabel = bits[0];
                if (bits.Length > 1)
                {
                    slider.DisplayValue = bits[1];
                }
            }
        }
    }
}
