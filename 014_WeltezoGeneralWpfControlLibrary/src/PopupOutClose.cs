/*
 * A `Popup` that closes when the mouse is released anywhere in a `Window` outside it. A static
 * class handler sees every `Window` mouse-up, including already handled ones. It walks a weak list
 * of all instances, drops collected ones and forwards the event to each live popup. An open popup
 * stays open on a release inside any popup unless `CloseOnInsideClick` is set, and closes on any
 * other release whose source is not `SourceOpenButton`.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Weltezo.General.WpfControlLibrary
{
    public class PopupOutClose : Popup
    {
        static PopupOutClose()
        {
            CloseOnInsideClickProperty = DependencyProperty.Register("CloseOnInsideClick", typeof(bool), typeof(PopupOutClose), new PropertyMetadata(true));
            SourceOpenButtonProperty = DependencyProperty.Register("SourceOpenButton", typeof(ButtonBase), typeof(PopupOutClose), new PropertyMetadata(null));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupOutClose), new FrameworkPropertyMetadata(typeof(PopupOutClose)));

            EventManager.RegisterClassHandler(typeof(Window), MouseUpEvent, new MouseButtonEventHandler(OnWindowMouseUp), true);
        }

        /// <summary>
        /// Weak references keep this shared list from holding popups alive; every access is under a
        /// lock because all instances share it.
        /// </summary>
        private static readonly List<WeakReference> instances = new List<WeakReference>();

        private static void OnWindowMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Live popups are copied under the lock and called outside it; the backward loop lets
            // `RemoveAt` skip nothing, and `Insert(0)` keeps creation order.
            List<PopupOutClose> live = new List<PopupOutClose>();
            lock (instances)
            {
                for (int i = instances.Count - 1; i >= 0; i--)
                {
                    PopupOutClose popup = instances[i].Target as PopupOutClose;
                    if (popup == null) instances.RemoveAt(i); else live.Insert(0, popup);
                }
            }
            foreach (PopupOutClose popup in live) popup.OnMouseUp(sender, e);
        }

        public PopupOutClose()
        {
            // With `StaysOpen` true the base popup never closes itself, so closing is left to
            // `OnMouseUp`.
            StaysOpen = true;

            lock (instances) { instances.Add(new WeakReference(this)); }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsOpen)
            {
                // "Inside" means inside any popup, not only this one, since the check only looks
                // for a `PopupRoot` ancestor.
                if (IsControlInsideAPopup(e.OriginalSource as DependencyObject)) { IsOpen = !CloseOnInsideClick; return; }

                // Compared by reference with `OriginalSource`, so only a release whose deepest hit
                // element is the button itself keeps the popup open.
                if (e.OriginalSource != SourceOpenButton) IsOpen = false;
            }
        }

        public static readonly DependencyProperty CloseOnInsideClickProperty;

        public bool CloseOnInsideClick
        {
            get { return (bool)GetValue(CloseOnInsideClickProperty); }
            set { SetValue(CloseOnInsideClickProperty, value); }
        }

        public static readonly DependencyProperty SourceOpenButtonProperty;

        public ButtonBase SourceOpenButton
        {
            get { return (ButtonBase)GetValue(SourceOpenButtonProperty); }
            set { SetValue(SourceOpenButtonProperty, value); }
        }
        /// <summary>
        /// Climbs visual parents for visual elements and logical parents otherwise, matching
        /// `PopupRoot` by type name because that type is not public; a null element returns false.
        /// </summary>
        public bool IsControlInsideAPopup(DependencyObject element)
        {
            DependencyObject tmpPrnt = element;
            while (tmpPrnt != null)
            {
                if (tmpPrnt.GetType().FullName == "System.Windows.Controls.Primitives.PopupRoot")
                {
                    return true;
                }
                if (tmpPrnt is Visual || tmpPrnt is Visual3D)
                {
                    tmpPrnt = VisualTreeHelper.GetParent(tmpPrnt);
                }
                else
                {
                    tmpPrnt = LogicalTreeHelper.GetParent(tmpPrnt);
                }
            }
            return false;
        }
    }
}
