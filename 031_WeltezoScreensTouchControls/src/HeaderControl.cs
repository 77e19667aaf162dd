/*
 * Skinnable header control with Stretch and ShowBackground dependency properties and a default
 * padding of 6,1,6,1. OnPropertiesChanged copies the "stretch", "showBackground" and "padding"
 * layout properties onto them. When it is called off the UI thread, it re-posts itself to the
 * dispatcher, so the dependency properties are only set on the thread that owns them.
 */
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("Header")]
    public class HeaderControl : SkinableScreenControl
    {
        static HeaderControl()
        {
            HeaderControl.StretchProperty = DependencyProperty.Register("Stretch", typeof(bool), typeof(HeaderControl), new UIPropertyMetadata(false));
            HeaderControl.ShowBackgroundProperty = DependencyProperty.Register("ShowBackground", typeof(bool), typeof(HeaderControl), new UIPropertyMetadata(true));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HeaderControl), new FrameworkPropertyMetadata(typeof(HeaderControl)));
        }

        public HeaderControl()
        {
            this.Padding = new Thickness(6, 1, 6, 1);
        }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (this.Properties != null)
            {
                // The base handler runs before this check, so on a re-posted call it runs a second
                // time, on the dispatcher thread.
                if (this.Dispatcher.CheckAccess() == true)
                {
                    bool value;

                    if (this.TryGetPropertyBoolean("stretch", out value) == true)
                    {
                        this.Stretch = value;
                    }
                    if (this.TryGetPropertyBoolean("showBackground", out value) == true)
                    {
                        this.ShowBackground = value;
                    }

                    string padding;
                    if (this.TryGetPropertyString("padding", out padding) == true)
                    {
                        ThicknessConverter tc = new ThicknessConverter();
                        // The invariant culture makes "4,2,4,2" parse as four values whatever the
                        // machine's separators are. ThicknessConverter also accepts one or two
                        // values, so "4" gives 4 on every side; a malformed string throws.
                        var thickness = (Thickness)tc.ConvertFromString(null,System.Globalization.CultureInfo.InvariantCulture, padding);
                        this.Padding = thickness;
                    }
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new VoidHandler(this.OnPropertiesChanged));
                }
            }
        }

        public static readonly DependencyProperty StretchProperty;
        public static readonly DependencyProperty ShowBackgroundProperty;

        public bool Stretch
        {
            get { return (bool)GetValue(StretchProperty); }
            set { SetValue(StretchProperty, value); }
        }

        public bool ShowBackground
        {
            get { return (bool)GetValue(ShowBackgroundProperty); }
            set { SetValue(ShowBackgroundProperty, value); }
        }
    }
}
