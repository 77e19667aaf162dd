/*
 * Renders a held handle by delegating to a ChannelHandleRenderer bound to the held handle, while
 * the HeldHandleRenderer base keeps both the real and the held handle. State updates, drawing and
 * rectangle changes are forwarded to the child, and each is skipped when the child is null.
 */
using System.Drawing;
using Weltezo.Acw.Titan.Handles;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.HandleObserver;

namespace Weltezo.Screens.Gdi.IntensityView
{
 internal class ChannelHeldHandleRenderer : HeldHandleRenderer, IChannelHandleRenderer, IHandleRenderer
 {
  public override void UpdateStateInfo()
  {
   if (ChildRenderer!=null) {
    ChildRenderer.UpdateStateInfo();
   }
  }

  /// <summary>
  /// The handle passed in is ignored; the child, already bound to the held handle, is refreshed.
  /// </summary>
  public override void UpdateStateInfo(Handle handle)
  {
   UpdateStateInfo();
  }

  public IChannelHandleRenderer ChildRenderer {
   get { return childRenderer; }
   set { childRenderer = value; }
  }

  public void DrawControl(Graphics graphics)
  {
   if (ChildRenderer!=null) {
    ChildRenderer.DrawControl(graphics);
   }
  }

  public void SetClientRectangle(RectangleF clientRectangle)
  {
   if (ChildRenderer!=null) {
    ChildRenderer.SetClientRectangle(clientRectangle);
   }
  }

  public ChannelHeldHandleRenderer(Handle realHandle, Handle heldHandle, AcwHandleLocation location, ProgrammerController programmers)
     : base(realHandle, heldHandle, location)
  {
   // The child is bound to heldHandle, not realHandle, so the cell shows the held handle's level.
   ChildRenderer = new ChannelHandleRenderer(heldHandle, location, programmers);
  }

  private IChannelHandleRenderer childRenderer;
 }
}
