/*
 * Marks and clears the pressed state of buttons and toggle buttons for touch input that arrives as
 * synthetic mouse events. The events are of the USB event-argument type defined below. Only events
 * of that type get the extra handling. Ordinary mouse events go straight to the standard WPF
 * behaviour.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

#pragma warning disable 1591
#pragma warning disable 1573
namespace Weltezo.Screens.Layout.WpfUsb.Controls
{
    public class WpfUsbButton : System.Windows.Controls.Button
    {
        /// <summary>
        /// A touch press is marked handled, focuses the button and shows it as pressed before the
        /// base handler runs.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            WpfUsbMouseButtonEventArgs usbArgs = e as WpfUsbMouseButtonEventArgs;
            if (usbArgs != null)
            {
                e.Handled = true;
                this.Focus();
                this.IsPressed = true;
            }

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // The base handler runs first, and the pressed state is cleared only for touch
            // releases.
            base.OnMouseLeftButtonUp(e);
            WpfUsbMouseButtonEventArgs usbArgs = e as WpfUsbMouseButtonEventArgs;
            if (usbArgs != null)
            {
                this.IsPressed = false;
            }
        }
    }

    public class WpfUsbToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        /// <summary>
        /// Does the same as the plain button's override: touch presses are marked handled, focus
        /// the control and set IsPressed before the base logic runs.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            WpfUsbMouseButtonEventArgs usbArgs = e as WpfUsbMouseButtonEventArgs;
            if (usbArgs != null)
            {
                e.Handled = true;
                this.Focus();
                this.IsPressed = true;
            }

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            WpfUsbMouseButtonEventArgs usbArgs = e as WpfUsbMouseButtonEventArgs;
            if (usbArgs != null)
            {
                this.IsPressed = false;
            }
        }
    }

    public class WpfUsbMouseButtonEventArgs : MouseButtonEventArgs
    {
        /// <summary>
        /// There is no real mouse here, so the primary mouse device and a zero timestamp fill the
        /// base fields. The touch's own time and position are carried in the properties below.
        /// </summary>
        public WpfUsbMouseButtonEventArgs(MouseButton button)
            : base(Mouse.PrimaryDevice, 0, button)
        {
        }

        public TimeSpan UsbTimeStamp { get; set; }
        public int PanelId { get; set; }
        public int TouchId { get; set; }
        public double TouchPositionX { get; set; }
        public double TouchPositionY { get; set; }
    }
}
