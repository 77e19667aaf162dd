/*
 * Declares a control that only exposes a title, a body text and an indicator image as dependency
 * properties, for a style or template to show. Its wrappers just forward to GetValue and SetValue,
 * so they return whatever styles or bindings have set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Weltezo.General.Utilities;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Summary description for TitanNetInfoBlock
    /// </summary>
    public class TitanNetInfoBlock : Control
    {
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public ImageSource IndicatorSource
        {
            get { return (ImageSource)GetValue(IndicatorSourceProperty); }
            set { SetValue(IndicatorSourceProperty, value); }
        }

        #region Dependency Properties

        /// <summary>
        /// Title and Text default to an empty string rather than null, so bound text shows nothing
        /// until set.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
                DependencyProperty.Register("Title", typeof(string), typeof(TitanNetInfoBlock),
                new UIPropertyMetadata(String.Empty));

        public static readonly DependencyProperty TextProperty =
                DependencyProperty.Register("Text", typeof(string), typeof(TitanNetInfoBlock),
                new UIPropertyMetadata(String.Empty));

        /// <summary>
        /// Defaults to null, so no indicator image exists until one is assigned.
        /// </summary>
        public static readonly DependencyProperty IndicatorSourceProperty =
                DependencyProperty.Register("IndicatorSource", typeof(ImageSource), typeof(TitanNetInfoBlock),
                new UIPropertyMetadata(null));

        #endregion
    }
}
