/*
 * Label that draws its DisplayText itself in OnRender instead of through content, within the
 * control's width and its height plus TextPadding. Changing DisplayText invalidates the visual so
 * the text is redrawn. Horizontal content alignment is mapped to a text alignment, and vertical
 * content alignment sets the vertical offset.
 */
using System;
using System.Diagnostics.Eventing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Weltezo.Screens.Touch.Controls
{
    // label that draw text within the preffered height
    class TextLabel : Label
    {
        /// <summary>
        /// Defaults to an empty string, with a callback that triggers a redraw on change.
        /// </summary>
        static public DependencyProperty DisplayTextProperty = DependencyProperty.Register("DisplayText", typeof(String), typeof(TextLabel),
            new PropertyMetadata("", OnDisplayTextChanged
                ));

        public String DisplayText
        {
            get { return (String)GetValue(DisplayTextProperty); }
            set { SetValue(DisplayTextProperty, value); }
        }

        static void OnDisplayTextChanged(DependencyObject textLabelDisplay, DependencyPropertyChangedEventArgs e)
        {
            TextLabel textLabel = textLabelDisplay as TextLabel;
            if (textLabel != null)
            {
                // The property metadata has no AffectsRender flag, so this call is what makes
                // OnRender run again.
                textLabel.InvalidateVisual();
            }
        }

        /// <summary>
        /// A plain CLR property: changing it does not redraw until something else causes a render.
        /// </summary>
        private double textPadding = 4.0;
        public double TextPadding
        {
            get { return textPadding; }
            set { textPadding = value; }
        }

        /// <summary>
        /// Stretch becomes Justify; any other value falls back to Left.
        /// </summary>
        private TextAlignment ConvertHorziontalAlignmentToTextAlignment(HorizontalAlignment horizontalAlignment)
        {
            switch (horizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    return TextAlignment.Left;

                case HorizontalAlignment.Center:
                    return TextAlignment.Center;

                case HorizontalAlignment.Right:
                    return TextAlignment.Right;

                case HorizontalAlignment.Stretch:
                    return TextAlignment.Justify;

                default:
                    return TextAlignment.Left;
            }
        }

        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            // Drawing is skipped for null text or a zero-sized control; an empty string passes the
            // check and draws nothing visible.
            if (DisplayText != null && ActualHeight > 0 && ActualWidth > 0)
            {
                // Create the initial formatted text string.
                FormattedText formattedText = new FormattedText
                    (
                        DisplayText,
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection,
                        new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                        FontSize,
                        this.Foreground,
                        VisualTreeHelper.GetDpi(this).PixelsPerDip
                    );

                // The width limit wraps lines, and the height limit (actual height plus padding)
                // cuts off lines that do not fit.
                formattedText.MaxTextWidth = ActualWidth;
                formattedText.MaxTextHeight = ActualHeight + TextPadding;
                formattedText.TextAlignment = ConvertHorziontalAlignmentToTextAlignment(HorizontalContentAlignment);

                // Top and Stretch draw at 0. For example, with height 30 and text height 20,
                // Center gives 5 and Bottom gives 10; text taller than the control gives a
                // negative offset.
                double ypos = 0;
                if (VerticalContentAlignment == VerticalAlignment.Center)
                {
                    ypos = (ActualHeight - formattedText.Height) / 2;
                }
                else if (VerticalContentAlignment == VerticalAlignment.Bottom)
                {
                    ypos = ActualHeight - formattedText.Height;
                }

                // X is always 0; horizontal placement comes from the TextAlignment within
                // MaxTextWidth.
                Point point = new Point(0, ypos);
                drawingContext.DrawText(formattedText, point);

            }
        }

    }
}
