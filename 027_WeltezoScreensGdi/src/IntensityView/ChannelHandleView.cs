/*
 * Represents one handle cell of the intensity view and draws it through a channel renderer. The
 * base class obtains renderers through the two factory overrides: a plain ChannelHandleRenderer
 * for a handle, or a ChannelHeldHandleRenderer for a held one. Each new renderer takes the cell's
 * current rectangle at once. Later rectangle changes are pushed to whichever renderer is current.
 * Drawing is skipped when suspended, when there is no renderer, or when the cell lies outside the
 * clip. Invalidation repaints just this cell on the parent control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Titan.Controllers.Handles;

namespace Weltezo.Screens.Gdi.IntensityView
{
 public class ChannelHandleView : HandleView
 {
  protected ProgrammerController programmers { get; set; }

  /// <summary>
  /// The renderer gets the current rectangle straight away, so it can draw before any later
  /// ClientRectangle assignment.
  /// </summary>
  protected override IHandleRenderer GetHandleRenderer(Handle handle)
  {
   ChannelHandleRenderer handleRenderer = new ChannelHandleRenderer(handle, Location, programmers);
   handleRenderer.SetClientRectangle(this.ClientRectangle);
   return handleRenderer;
  }

  protected override IHandleRenderer GetHeldHandleRenderer(Handle realHandle, Handle heldHandle)
  {
   ChannelHeldHandleRenderer heldHandleRenderer = new ChannelHeldHandleRenderer(realHandle, heldHandle, Location, programmers);
   heldHandleRenderer.SetClientRectangle(this.ClientRectangle);
   return heldHandleRenderer;
  }

  /// <summary>
  /// Null when the base renderer is absent or is not a channel renderer; the callers below check
  /// for that.
  /// </summary>
  protected IChannelHandleRenderer RenderClient => base.RenderClient as IChannelHandleRenderer;

  public Control ParentControl {
   get { return this.control; }
   set { this.control = value; }
  }

  /// <summary>
  /// The value is kept even with no renderer, so renderers created later by the factories still
  /// receive it.
  /// </summary>
  public RectangleF ClientRectangle {
   get { return this.clientRectangle; }
   set
   {
    this.clientRectangle = value;
    if (this.RenderClient != null) {
     this.RenderClient.SetClientRectangle(clientRectangle);
    }
   }
  }

  public void DrawView(Graphics graphics)
  {
   if (!suspendDrawing) {
    // Cells outside the clip region of the current paint are skipped.
    if (graphics.Clip.IsVisible(ClientRectangle)&&RenderClient!=null) {
     RenderClient.DrawControl(graphics);
    }
   }
  }

  /// <summary>
  /// A selection change is handled by the base class's asynchronous update instead of redrawing
  /// here.
  /// </summary>
  protected override void handle_SelectedChanged(object sender, EventArgs e)
  {
   this.AsyncUpdate(AcwClientId.Empty);
  }

  protected override void Invalidate()
  {
   base.Invalidate();
   // The float rectangle is rounded to whole pixels so the parent repaints only this cell's area.
   this.ParentControl.Invalidate(Rectangle.Round(ClientRectangle));
  }

  public ChannelHandleView(Control control, ChannelHandleGroupView groupView, int page, int index, bool followCurrentPage, ProgrammerController programmers)
  {
   ParentControl = control;
   // Both fields are set before Initialise, so they are already in place if the base class builds
   // a renderer during initialisation.
   this.programmers = programmers;
   this.Initialise(groupView.Group, page, index, followCurrentPage);
  }

  private Control control;

  /// <summary>
  /// A 1x1 placeholder until the owner lays the cell out.
  /// </summary>
  private RectangleF clientRectangle = new RectangleF(0, 0, 1, 1);
 }
}
