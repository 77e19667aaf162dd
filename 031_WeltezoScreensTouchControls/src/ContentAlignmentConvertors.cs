/*
 * Two one-way WPF value converters split a System.Drawing ContentAlignment into its column, as a
 * TextAlignment, and its row, as a VerticalAlignment. This lets a label aligned in WinForms terms
 * be laid out in WPF. Both treat null, or any value that is not a ContentAlignment, as centred.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// The column of a ContentAlignment (the prompt label's alignment) as a WPF TextAlignment.
    /// </summary>
    public class ContentAlignmentToTextAlignmentConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as cast yields null for null or a value of another type, which matches no case
            // and lands on Center, as TopCenter, MiddleCenter and BottomCenter do.
            switch (value as ContentAlignment?)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.BottomLeft:
                    return TextAlignment.Left;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    return TextAlignment.Right;
                default:
                    return TextAlignment.Center;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only source-to-target bindings work with this converter; a TwoWay binding that
            // writes back throws here.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The row of a ContentAlignment (the prompt label's alignment) as a WPF VerticalAlignment.
    /// </summary>
    public class ContentAlignmentToVerticalAlignmentConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // As above, a null or foreign value falls to Center, and so do MiddleLeft,
            // MiddleCenter and MiddleRight.
            switch (value as ContentAlignment?)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.TopCenter:
                case ContentAlignment.TopRight:
                    return VerticalAlignment.Top;
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    return VerticalAlignment.Bottom;
                default:
                    return VerticalAlignment.Center;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
