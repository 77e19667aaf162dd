/*
 * Acts as one slot of WingHandleView, observing the handle at a page and index of a group while
 * following the current page. Renderers come from the HandleRenderer factory, and held handles are
 * wrapped in a GdiHeldHandleRenderer that uses the same factory. The slot stores its rectangle and
 * passes it to each renderer. It draws only when not suspended and inside the clip. Selection
 * changes are queued onto the UI synchronisation context before the renderer is told and the slot
 * invalidated. While a handle is attached, LevelChanged on level-aware state info is also hooked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Gdi.Screen.WingHandleView
{
 public class WingHandleSlotView : Weltezo.Titan.Controllers.HandleObserver.HandleView, IDisposable
 {
  public WingHandleSlotView(WingHandleView control, HandleGroup group, int page, int index)
  {
   this.control = control;
   // A 1x1 placeholder until WingHandleView.CalculateCellSizes assigns the real cell.
   this.clientRectangle = new RectangleF(0f, 0f, 1f, 1f);
   base.Initialise(group, page, index, true);
  }

  protected IGdiHandleRenderer RenderClient => base.RenderClient as IGdiHandleRenderer;

  public void SetClientRectangle(RectangleF clientRectangle)
  {
   this.clientRectangle = clientRectangle;
   if (this.RenderClient != null) {
    this.RenderClient.SetClientRectangle(clientRectangle);
   }
  }

  public void DrawView(Graphics graphics)
  {
   if (!base.suspendDrawing) {
    // The renderer is read into a local once, so the null check and the draw use the same
    // instance.
    IGdiHandleRenderer renderClient = this.RenderClient;
    if (renderClient!=null&&graphics.Clip.IsVisible(this.clientRectangle)) {
     renderClient.DrawControl(graphics);
    }
   }
  }

  protected override IHandleRenderer GetHandleRenderer(Handle handle)
  {
   IGdiHandleRenderer handleRenderer = HandleRenderer.GetHandleRenderer(handle, base.Location, this.control);
   handleRenderer.SetClientRectangle(this.clientRectangle);
   return handleRenderer;
  }

  protected override IHandleRenderer GetHeldHandleRenderer(Handle realHandle, Handle heldHandle)
  {
   // The held renderer gets a factory that builds child renderers with this slot's Location and
   // the given control.
   GdiHeldHandleRenderer gdiHeldHandleRenderer = new GdiHeldHandleRenderer(realHandle, heldHandle, this.control, (h, c) => HandleRenderer.GetHandleRenderer(h, base.Location, c));
   gdiHeldHandleRenderer.SetClientRectangle(this.clientRectangle);
   return gdiHeldHandleRenderer;
  }

  protected override void Invalidate()
  {
   base.Invalidate();
   this.control.Invalidate(Rectangle.Round(this.clientRectangle));
  }

  protected override void handle_SelectedChanged(object sender, EventArgs e)
  {
   // Selection work is queued on the control's UI synchronisation context rather than run on the
   // raising thread.
   this.control.BeginInvokeOnUiSynchronizationContext(SelectedChanged);
  }

  protected void SelectedChanged()
  {
   IGdiHandleRenderer renderClient = this.RenderClient;
   if (renderClient!=null) {
    renderClient.SelectedStateChanged();
   }
   this.Invalidate();
  }

  /// <summary>
  /// The base attach runs first; then, under handleViewLock, only state info that is
  /// ILevelChangedStateInfo gets LevelChanged wired to handleUpdatedHandler.
  /// </summary>
  protected override void AttachHandleEvents(Handle handle)
  {
   base.AttachHandleEvents(handle);
   lock (base.handleViewLock) {
    if (handle!=null) {
     StateInfo stateInfo = null;
     if (base.attachedInfoObjects.TryGetValue(handle, out stateInfo)&&stateInfo is ILevelChangedStateInfo) {
      ((ILevelChangedStateInfo)stateInfo).LevelChanged += this.handleUpdatedHandler;
     }
    }
   }
  }

  /// <summary>
  /// The reverse of AttachHandleEvents: LevelChanged is unhooked under the lock before the base
  /// detach runs.
  /// </summary>
  protected override void DetachHandleEvents(Handle handle)
  {
   lock (base.handleViewLock) {
    if (handle!=null) {
     StateInfo stateInfo = null;
     if (base.attachedInfoObjects.TryGetValue(handle, out stateInfo)&&stateInfo is ILevelChangedStateInfo) {
      ((ILevelChangedStateInfo)stateInfo).LevelChanged -= this.handleUpdatedHandler;
     }
    }
   }
   base.DetachHandleEvents(handle);
  }

  // Space between a slot's outline and its text, on each side
  internal const int textXSpacing = 1;

  private WingHandleView control;

  private RectangleF clientRectangle;
 }
}
