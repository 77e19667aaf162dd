/*
 * Generic WPF wrapper that creates a GDI screen control of type T inside a WindowsFormsHost and
 * keeps it supplied with this control's layout properties.
 */
using System.Windows.Forms.Integration;
using System.Windows.Input;
using Weltezo.Menus;
using Weltezo.Screens.Gdi;
using Weltezo.Screens.Layout.Gdi;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Layout;

namespace Weltezo.Screens.Touch.Controls
{
    public class LcdHost<T> : Weltezo.Screens.Layout.Wpf.ScreenControl where T : Weltezo.Screens.Layout.Gdi.ScreenControl, new()
    {
        WindowsFormsHost host;

        Weltezo.Screens.Layout.Gdi.ScreenControl lcdScreen;

        public LcdHost()
        {
            this.host = new WindowsFormsHost();
            this.host.Child = new T();
            ((Weltezo.Screens.Layout.Gdi.ScreenControl)this.host.Child).Properties = this.Properties;
            this.lcdScreen = (Weltezo.Screens.Layout.Gdi.ScreenControl)host.Child;
            this.Content = host;
        }

        protected override void OnPropertiesChanged()
        {
            if (this.lcdScreen != null)
            {
                // The child receives the new properties before the base notification runs.
                this.lcdScreen.Properties = this.Properties;
            }
            base.OnPropertiesChanged();
        }

        public override void Dispose()
        {
            if (host != null)
                host.Dispose();
            base.Dispose();
        }
    }
}
