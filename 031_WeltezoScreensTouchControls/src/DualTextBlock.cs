/*
 * A TextBlock that carries extra state for showing two texts: a second string, a mode flag, which
 * of the two texts is active, whether fade and delay times follow a global setting, and a
 * selection flag. The class only stores these values as dependency properties so that styles,
 * triggers and bindings can use them; nothing in it acts on them.
 */
using System.Windows;
using System.Windows.Controls;

namespace Weltezo.Screens.Touch.Controls
{
    public class DualTextBlock : TextBlock
    {
        /// <summary>
        /// The defaults start with the first text active and the second inactive, and DualText
        /// starts as an empty string rather than null.
        /// </summary>
        public static DependencyProperty DualTextProperty = DependencyProperty.Register("DualText", typeof(string), typeof(DualTextBlock), new PropertyMetadata(string.Empty));
        public static DependencyProperty DualModeProperty = DependencyProperty.Register("DualMode", typeof(bool), typeof(DualTextBlock), new PropertyMetadata(true));
        public static DependencyProperty Text1ActiveProperty = DependencyProperty.Register("Text1Active", typeof(bool), typeof(DualTextBlock), new PropertyMetadata(true));
        public static DependencyProperty Text2ActiveProperty = DependencyProperty.Register("Text2Active", typeof(bool), typeof(DualTextBlock), new PropertyMetadata(false));
        /// <summary>
        /// Both timing flags default to true, so the global fade and delay values are the default
        /// choice until a caller turns them off.
        /// </summary>
        public static readonly DependencyProperty IsGlobalFadeTimeProperty = DependencyProperty.Register("IsGlobalFadeTime", typeof(bool), typeof(DualTextBlock), new UIPropertyMetadata(true));
        public static readonly DependencyProperty IsGlobalDelayTimeProperty = DependencyProperty.Register("IsGlobalDelayTime", typeof(bool), typeof(DualTextBlock), new UIPropertyMetadata(true));
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(DualTextBlock), new UIPropertyMetadata(false));

        public DualTextBlock()
        {
        }

        /// <summary>
        /// Sets the inherited TextBlock Text, while DualText stays at its empty default.
        /// </summary>
        public DualTextBlock(string text)
        {
            this.Text = text;
        }

        public string DualText
        {
            get { return (string)this.GetValue(DualTextProperty); }
            set { this.SetValue(DualTextProperty, value); }
        }

        public bool DualMode
        {
            get { return (bool)this.GetValue(DualModeProperty); }
            set { this.SetValue(DualModeProperty, value); }
        }

        public bool Text1Active
        {
            get { return (bool)this.GetValue(Text1ActiveProperty); }
            set { this.SetValue(Text1ActiveProperty, value); }
        }

        public bool Text2Active
        {
            get { return (bool)this.GetValue(Text2ActiveProperty); }
            set { this.SetValue(Text2ActiveProperty, value); }
        }

        public bool IsGlobalFadeTime
        {
            get { return (bool)this.GetValue(IsGlobalFadeTimeProperty); }
            set { this.SetValue(IsGlobalFadeTimeProperty, value); }
        }

        public bool IsGlobalDelayTime
        {
            get { return (bool)this.GetValue(IsGlobalDelayTimeProperty); }
            set { this.SetValue(IsGlobalDelayTimeProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }
    }
}
