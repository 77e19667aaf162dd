/*
 * A button-like content control. Releasing the left mouse button over it raises the bubbling Click
 * routed event. IsPressed is recomputed on enter, leave, left press and any button release as
 * "left button down while the pointer is over the control".
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Weltezo.General.WpfControlLibrary.ZoomBar
{
    public class ZoomBarButton : ContentControl
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ZoomBarButton));
        public event RoutedEventHandler Click { add { AddHandler(ClickEvent, value); } remove { RemoveHandler(ClickEvent, value); } }

        /// <summary>
        /// Points the default style key at this type so its theme style applies.
        /// </summary>
        static ZoomBarButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoomBarButton), new FrameworkPropertyMetadata(typeof(ZoomBarButton)));
        }

        public static readonly DependencyProperty IsPressedProperty =
                               DependencyProperty.Register("IsPressed", typeof(bool), typeof(ZoomBarButton),
                                                    new UIPropertyMetadata(false));

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Click fires on any left release over the control, even if the press started
            // elsewhere. The args are then marked handled, so the mouse-up stops routing further.
            RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            e.Handled = true;
            base.OnMouseLeftButtonUp(e);
        }

        public bool IsPressed
        {
            get { return (bool)GetValue(IsPressedProperty); }
            set { SetValue(IsPressedProperty, value); }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            UpdatedIsPressed();
        }

        void UpdatedIsPressed()
        {
            // Because this reads the global button state, IsPressed turns true when the pointer
            // enters with the left button already held down.
            IsPressed = (Mouse.LeftButton == MouseButtonState.Pressed) && IsMouseOver;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            UpdatedIsPressed();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            UpdatedIsPressed();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            UpdatedIsPressed();
        }
    }
}
