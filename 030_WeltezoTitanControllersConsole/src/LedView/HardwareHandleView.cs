/*
 * Handle view that drives hardware outputs from a HardwareHandleGroupView instead of a full button
 * engine. When the base HandleView asks for a renderer, the view picks the normal or held variant.
 * It passes the group view, the handle (null for an empty slot) and the output connection that the
 * group's output render socket returns for this view's handle index. Subclasses supply the
 * concrete renderers. Invalidate also pushes state info to whichever render client is active.
 */
using System;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Titan.Controllers.Console.HardwareRenderers;

namespace Weltezo.Titan.Controllers.Console.LedView
{
    /// <summary>
    /// Pretty much the same as an HBE Handle View, uses a handle group view as a basis instead of a full
    /// hardware button engine. Essentially creates the specific renderers and passes them as the 
    /// HBE would.
    /// </summary>
    public abstract class HardwareHandleView : HandleView
    {
        private HardwareHandleGroupView groupView;

        /// <summary>
        /// groupView is stored before Initialise is called, so GroupView is already set if
        /// initialisation leads to a renderer request.
        /// </summary>
        public HardwareHandleView(HardwareHandleGroupView group, int page, int index, bool followCurrentPage) 
        {
        	groupView = group;
        	
            this.Initialise(groupView.Group, page, index, followCurrentPage);
        }
        
        protected HardwareOutputConnection GetOutputForCurrentIndex()
        {
        	// Looked up afresh on each call using the current HandleIndex, so a renderer created
        	// after the index changes gets the matching connection.
        	return this.GroupView.OutputRenderSocket.GetRenderer(this.HandleIndex);
        }
        
        protected virtual IHandleRenderer CreateEmptyHandleRenderer()
        {
            return CreateHandleRenderer(this.GroupView, null, GetOutputForCurrentIndex());
        }
        
        protected virtual IHandleRenderer CreateEmptyHeldHandleRenderer(Handle realHandle)
        {
            return CreateHeldHandleRenderer(this.GroupView, realHandle, null, GetOutputForCurrentIndex());
        }

        protected abstract IHandleRenderer CreateHandleRenderer(HandleGroupView group, Handle handle, HardwareOutputConnection renderer);

        protected abstract IHandleRenderer CreateHeldHandleRenderer(HandleGroupView group, Handle realHandle, Handle heldHandle, HardwareOutputConnection renderer);

        protected override IHandleRenderer GetHandleRenderer(Handle handle)
        {
            // A null handle means an empty slot. The empty renderer still receives this index's
            // output connection; only the handle is null.
            if (handle == null)
            {
                return this.CreateEmptyHandleRenderer();
            }
            else
            {
            	return this.CreateHandleRenderer(this.GroupView, handle, GetOutputForCurrentIndex());
            }
        }

        protected override IHandleRenderer GetHeldHandleRenderer(Handle realHandle, Handle heldHandle)
        {
            if (heldHandle == null)
            {
            	// The held renderer for an empty held slot keeps the real handle and passes null
            	// only for the held one.
            	return CreateEmptyHeldHandleRenderer(realHandle);
            }
            else
            {
            	return CreateHeldHandleRenderer(this.GroupView, realHandle, heldHandle, GetOutputForCurrentIndex());
            }
        }

        protected override void Invalidate()
        {
            base.Invalidate();

            // The held-over client takes priority: when one exists, only it is updated, and the
            // normal client is updated only when there is no held-over client.
            if (this.HeldOverHandleRenderClient != null)
            {
                this.HeldOverHandleRenderClient.UpdateStateInfo();
            }
            else
            {
                if (this.NormalHandleRenderClient != null)
                {
                    this.NormalHandleRenderClient.UpdateStateInfo();
                }
            }
        }

        public HardwareHandleGroupView GroupView
        {
            get { return groupView; }
            set { groupView = value; }
        }
    }
}
