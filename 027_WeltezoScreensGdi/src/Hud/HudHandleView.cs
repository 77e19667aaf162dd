/*
 * Connects one handle slot to a GDI renderer on a given control. It keeps the slot's rectangle,
 * gives it to each renderer it creates and draws only when the paint clip touches that rectangle.
 * Selection changes are queued onto the control's UI thread, where the renderer is recoloured and
 * the slot repainted.
 */
using System.Windows.Forms;
using System.Drawing;
using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Menus;
using Weltezo.Titan.Controllers.Handles;
using System;

namespace Weltezo.Screens.Gdi.Hud
{
    public class HudHandleView : HandleView, IDisposable
    {
        private Control control;
        private RectangleF clientRectangle;

        public HudHandleView( Control control, HandleGroup group, int page, int index, bool followCurrentPage)
        {
            this.control = control;
            // A 1 by 1 area stands in until SetClientRectangle, so a renderer created before the
            // real layout still gets a non-empty rectangle.
            clientRectangle = new RectangleF(0, 0, 1, 1);
            Initialise(group, page, index, followCurrentPage);
        }

        /// <summary>
        /// Null when there is no renderer or it is not a GDI renderer; callers here check for that.
        /// </summary>
        protected IGdiHandleRenderer RenderClient { get { return base.RenderClient as IGdiHandleRenderer; } }

        /// <summary>
        /// The rectangle is stored so that renderers created later, and Invalidate, use the same
        /// area.
        /// </summary>
        public void SetClientRectangle(RectangleF clientRectangle)
        {
            this.clientRectangle = clientRectangle;
            if (RenderClient != null)
            {
                RenderClient.SetClientRectangle(clientRectangle);
            }
        }

        public void DrawView(Graphics graphics)
        {
            // suspendDrawing comes from the base view. The clip test skips tiles outside the
            // region being repainted.
            if (!suspendDrawing)
            {
                IGdiHandleRenderer renderer = RenderClient;
                if (renderer != null && graphics.Clip.IsVisible(clientRectangle))
                {
                    renderer.DrawControl(graphics);
                }
            }
        }

        protected override IHandleRenderer GetHandleRenderer(Handle handle)
        {
            IGdiHandleRenderer renderer = HandleRenderer.GetHandleRenderer(handle, control);
            // The renderer is laid out at once, because HandleRenderer sizes its fonts and
            // rectangles only in SetClientRectangle.
            renderer.SetClientRectangle(clientRectangle);
            return renderer as IHandleRenderer;
        }

        protected override IHandleRenderer GetHeldHandleRenderer(Handle realHandle, Handle heldHandle)
        {
            // The held renderer receives the same factory used for ordinary handles, as a delegate
            // over a handle and a control.
            GdiHeldHandleRenderer gdiHandle = new GdiHeldHandleRenderer(realHandle, heldHandle, control, (h, c) => HandleRenderer.GetHandleRenderer(h, c));
            gdiHandle.SetClientRectangle(clientRectangle);

            return gdiHandle as IHandleRenderer;
        }

        #region Update Views
        protected override void Invalidate()
        {
            base.Invalidate();
            // Repaints only this slot's area, rounded to whole pixels.
            control.Invalidate(Rectangle.Round(clientRectangle));
        }
        protected override void handle_SelectedChanged(object sender, EventArgs e)
        {
            // BeginInvoke queues the work on the control's UI thread and returns without waiting,
            // so the brush is recoloured on the thread that paints.
            control.BeginInvoke(new VoidHandler(SelectedChanged));
        }

        /// <summary>
        /// Recolours before invalidating so the repaint it triggers uses the new gradient.
        /// </summary>
        protected void SelectedChanged()
        {
            IGdiHandleRenderer renderer = RenderClient;
            if(renderer != null)
            {
                renderer.SelectedStateChanged();
            }
            Invalidate();
        }
        #endregion
    }
}
