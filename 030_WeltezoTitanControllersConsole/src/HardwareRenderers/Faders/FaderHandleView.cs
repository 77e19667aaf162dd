/*
 * Hardware handle view for faders. Every renderer it makes, for a real, held or empty slot, is
 * either a fader renderer from FaderHandleRenderer.GetRenderer or an EmptyFaderHandleRenderer. It
 * also rewires the attached state info so that fader views follow FaderUpdated events in place of
 * general Updated ones.
 */
using System;
using Weltezo.Titan.Controllers.Console.LedView;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Titan.Controllers.Console.HardwareRenderers.Faders
{
	public class FaderHandleView : HardwareHandleView
	{
		public FaderHandleView(HardwareHandleGroupView group, int page, int index, bool followCurrentPage)
			: base(group, page, index, followCurrentPage)
		{
		}

		protected override IHandleRenderer CreateHandleRenderer(HandleGroupView group, Handle handle, HardwareOutputConnection renderer)
		{
			return FaderHandleRenderer<Handle, StateInfo>.GetRenderer(group as FaderHandleGroupView, Location, handle, renderer);
		}

		protected override IHandleRenderer CreateHeldHandleRenderer(HandleGroupView group, Handle realHandle, Handle heldHandle, HardwareOutputConnection renderer)
		{
			// A held slot renders the held handle, not the real one.
			return FaderHandleRenderer<Handle, StateInfo>.GetRenderer(group as FaderHandleGroupView, Location, heldHandle, renderer);
		}

		protected override IHandleRenderer CreateEmptyHandleRenderer()
		{
			// The location is rebuilt from the group name, page and index, since no handle
			// supplies one.
			return new EmptyFaderHandleRenderer(GroupView as FaderHandleGroupView, new Acw.Titan.Handles.AcwHandleLocation(Group.Name, HandlePage, HandleIndex), GetOutputForCurrentIndex());
		}

		protected override IHandleRenderer CreateEmptyHeldHandleRenderer(Handle realHandle)
		{
			return new EmptyFaderHandleRenderer(GroupView as FaderHandleGroupView, new Acw.Titan.Handles.AcwHandleLocation(Group.Name, HandlePage, HandleIndex), GetOutputForCurrentIndex());
		}

		protected override void AttachHandleEvents(Handle handle)
		{
			base.AttachHandleEvents(handle);

			if (handle != null)
			{

				// Runs after the base attach. The info's handleUpdatedHandler is taken off Updated
				// and handleChangedHandler is put on FaderUpdated.
				lock (handleViewLock)
				{
					StateInfo info = null;
					if (this.attachedInfoObjects.TryGetValue(handle, out info))
					{
						if (info != null)
						{
							info.Updated -= this.handleUpdatedHandler;
							info.FaderUpdated += this.handleChangedHandler;
						}
					}
				}
			}
		}

		protected override void DetachHandleEvents(Handle handle)
		{
			if (handle != null)
			{
				lock (handleViewLock)
				{
					StateInfo info = null;
					if (this.attachedInfoObjects.TryGetValue(handle, out info))
					{
						if (info != null)
						{
							// FaderUpdated is unhooked before the base detach runs.
							info.FaderUpdated -= this.handleChangedHandler;
						}
					}
				}
			}

			base.DetachHandleEvents(handle);
		}
	}

}
