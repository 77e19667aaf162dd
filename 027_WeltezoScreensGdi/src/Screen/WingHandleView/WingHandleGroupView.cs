/*
 * Holds a row of wing handle slot views for one handle group, page and start index. CreateNewViews
 * builds one slot per handle across the control's width and installs the slots as the base class's
 * views. DrawAllViews paints each slot onto a shared Graphics.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Handles;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus.Keyboard;
using Weltezo.Screens.Framework;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Gdi.Screen.WingHandleView
{
    public class WingHandleGroupView : HandleGroupView
    {
        public WingHandleGroupView(HandleController controller, HandleGroup group, int page, int startIndex) :
            base(controller, group, page, true, startIndex)
        { }

        public void DrawAllViews(Graphics graphics)
        {
            try
            {
                // Null arrays and null slots are skipped. An exception from any slot is logged as
                // critical and ends this drawing pass instead of leaving the method.
                if (HandleViews != null)
                {
                    foreach (WingHandleSlotView gdiHandleView in HandleViews)
                    {
                        if (gdiHandleView != null)
                        {
                            gdiHandleView.DrawView(graphics);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionManager.LogException(exc, TraceEventType.Critical);
            }
        }

        /// <summary>
        /// This is null when the base array is not a WingHandleSlotView array, which DrawAllViews
        /// checks for.
        /// </summary>
        public new WingHandleSlotView[] HandleViews { get { return base.HandleViews as WingHandleSlotView[]; } }

        public virtual void CreateNewViews(int handlesAcrossWidth, WingHandleView control)
        {
            var newViews = new WingHandleSlotView[handlesAcrossWidth];
            for (int i = handlesAcrossWidth - 1; i >= 0; i--)
            {
                // Slot i shows handle index StartIndex + i, so with StartIndex 10 and a width of 4
                // the slots cover 10 to 13.
                newViews[i] = new WingHandleSlotView(control, Group, Page, i + StartIndex);
            }

            base.HandleViews = newViews;
        }
    }
}
