/*
 * Combines two GDI handle renderers into one: one for the real handle and one for the held handle,
 * both created through a supplied factory delegate bound to the parent control. Updates, selection
 * changes, drawing and disposal are passed on to both renderers. The client area is split
 * vertically between them. RealHandle and HeldHandle are not stored here; they are read back from
 * each renderer's BoundHandle.
 */
using Weltezo.Titan.Controllers.Handles;

using System;
using System.Drawing;
using Weltezo.Screens.Framework;
using System.Windows.Forms;
using Handle = Weltezo.Titan.Controllers.Handles.Handle;
using IHandleRenderer = Weltezo.Titan.Controllers.HandleObserver.IHandleRenderer;


namespace Weltezo.Screens.Gdi
{
	public class GdiHeldHandleRenderer : Weltezo.Titan.Controllers.HandleObserver.HeldHandleRenderer, IGdiHandleRenderer
    {
        protected IGdiHandleRenderer HudHeldOverHandleRenderer { get; set; }
        protected IGdiHandleRenderer HudRealHandleRenderer { get; set; }

        /// <summary>
        /// Share of the client height given to the real-handle renderer, which sits on top. The
        /// held renderer gets the rest: a height of 100 gives 40 on top and 60 below.
        /// </summary>
        protected const float realHandleProportion = 0.4f;
        protected System.Windows.Forms.Control parentControl;

        private Func<Handle, Control, IGdiHandleRenderer> getRendererDelegate;

        public override Handle RealHandle
        {
            get
            {
                return HudRealHandleRenderer.BoundHandle;
            }
        }

        public override Handle HeldHandle
        {
            get
            {
                return HudHeldOverHandleRenderer.BoundHandle;
            }
        }

        /// <summary>
        /// The delegate and parent control are stored before the two GetHandleRenderer calls,
        /// because GetHandleRenderer reads both of them.
        /// </summary>
        public GdiHeldHandleRenderer(Handle realHandle, Handle heldHandle, System.Windows.Forms.Control parentControl, Func<Handle, Control, IGdiHandleRenderer> getRenderer)
		{
            getRendererDelegate = getRenderer;
            this.parentControl = parentControl;
			HudHeldOverHandleRenderer = GetHandleRenderer(heldHandle);
            HudRealHandleRenderer = GetHandleRenderer(realHandle);
		}

        /// <summary>
        /// Calls the factory with the stored parent control, so every renderer built here is bound
        /// to the same control.
        /// </summary>
        protected IGdiHandleRenderer GetHandleRenderer(Handle handle)
        {
            return this.getRendererDelegate(handle, parentControl);
        }

		public override void UpdateStateInfo()
		{
            HudHeldOverHandleRenderer.UpdateStateInfo();
            HudRealHandleRenderer.UpdateStateInfo();
		}

        /// <summary>
        /// The two checks are independent. If the same handle is both held and real, both renderers
        /// refresh.
        /// </summary>
        public override void UpdateStateInfo(Handle handle)
        {
            if(handle == HeldHandle)
                HudHeldOverHandleRenderer.UpdateStateInfo();
            if(handle == RealHandle)
                HudRealHandleRenderer.UpdateStateInfo();
        }

        public void SelectedStateChanged()
        {
            HudHeldOverHandleRenderer.SelectedStateChanged();
            HudRealHandleRenderer.SelectedStateChanged();
        }

        /// <summary>
        /// The held renderer draws first and the real renderer second, so the real one paints over
        /// it wherever their areas meet.
        /// </summary>
        public void DrawControl(Graphics graphics)
        {
            HudHeldOverHandleRenderer.DrawControl(graphics);
            HudRealHandleRenderer.DrawControl(graphics);
        }

        public void SetClientRectangle(RectangleF ClientRectangle)
        {
            // With ClientRectangle (0,0,200,100), SplitRectangle is (0,0,200,40) for the real
            // handle and FaderRectangle is (0,40,200,60) for the held handle. The two areas touch
            // but do not overlap.
            RectangleF SplitRectangle = new RectangleF(ClientRectangle.X, ClientRectangle.Y, ClientRectangle.Width, ClientRectangle.Height * realHandleProportion);
            RectangleF FaderRectangle = new RectangleF(ClientRectangle.X, ClientRectangle.Y + SplitRectangle.Height, ClientRectangle.Width, ClientRectangle.Height - SplitRectangle.Height);


            HudRealHandleRenderer.SetClientRectangle(SplitRectangle);
            HudHeldOverHandleRenderer.SetClientRectangle(FaderRectangle);
        }

		/// <summary>
		/// The base is disposed first. Each child renderer is then disposed only if it was set.
		/// </summary>
		public override void Dispose()
		{
            base.Dispose();
            if (HudHeldOverHandleRenderer != null)
                HudHeldOverHandleRenderer.Dispose();

            if (HudRealHandleRenderer != null)
                HudRealHandleRenderer.Dispose();
		}
	}
}
