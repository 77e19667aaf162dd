/*
 * Holds the handle group's slots as HudHandleView objects, one per handle position across the
 * width, and paints each of them onto the Graphics being painted.
 */
using System.Windows.Forms;
using System.Drawing;

using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.HandleObserver;


using Weltezo.General.ExceptionHandling;
using System.Diagnostics;
using System.Xml;

namespace Weltezo.Screens.Gdi.Hud
{
    public class HudHandleGroupView : HandleGroupView
    {
        public HudHandleGroupView(HandleController controller, HandleGroup group, int page, bool followCurrentPage, int startIndex)
            : base(controller, group, page, followCurrentPage, startIndex)
        {
        }

        public HudHandleGroupView(HandleController controller, XmlNode node)
            : base(controller, node)
        {
        }

        #region Public Methods

        /// <summary>
        /// Null slots are skipped. Any exception is logged as critical instead of leaving the paint
        /// call, so the remaining views are not drawn in that pass but the control keeps painting
        /// later.
        /// </summary>
        public void DrawAllViews(Graphics graphics)
        {
            try
            {
                if (HandleViews != null)
                {
                    foreach (HudHandleView view in HandleViews)
                    {
                        if (view != null)
                        {
                            view.DrawView(graphics);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                e.Data.Add("White box with red cross alert", "An exception was caught in ExpertHandleGroupView.DrawAllViews that would have broken the GDI drawing system. Report this error to Alex Morgan.");
                ExceptionManager.LogException(e, TraceEventType.Critical);
            }
        }

        /// <summary>
        /// An as-cast, so it is null when the base array is not a HudHandleView array, and
        /// DrawAllViews then draws nothing.
        /// </summary>
        public HudHandleView[] HandleViews
        {
            get { return base.HandleViews as HudHandleView[]; }
        }

        /// <summary>
        /// Slot i shows handle index StartIndex plus i on the group's page; for example, 4 across
        /// with StartIndex 8 gives indexes 8 to 11. The finished array then replaces the base views
        /// in one assignment.
        /// </summary>
        public virtual void CreateNewViews(int handlesAcrossWidth, Control control)
        {
            HudHandleView[] newViews = new HudHandleView[handlesAcrossWidth];
            for (int i = handlesAcrossWidth - 1; i >= 0; i--)
            {
                newViews[i] = new HudHandleView(control, Group, Page, i + StartIndex, FollowCurrentPage);
            }

            base.HandleViews = newViews;
        }
        #endregion
    }
}
