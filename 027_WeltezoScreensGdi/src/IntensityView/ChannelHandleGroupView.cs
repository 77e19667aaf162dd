/*
 * Builds and paints one row of ChannelHandleView cells for a handle group. CreateAllViews makes
 * one view per column, binds column i to handle index i + StartIndex on the group's page, and
 * stores the array in the base class's HandleViews. DrawAllViews then asks each non-null view to
 * draw itself on the shared Graphics, logging any exception instead of letting it escape the paint
 * path.
 */
using System;
using System.Drawing;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.HandleObserver;
using Weltezo.Titan.Controllers.Handles;
using System.Diagnostics;
using System.Windows.Forms;

namespace Weltezo.Screens.Gdi.IntensityView
{
 public class ChannelHandleGroupView : HandleGroupView
 {
  public ChannelHandleGroupView(HandleController controller, HandleGroup group, int page, bool followCurrentPage,
   int startIndex)
   : base(controller, group, page, followCurrentPage, startIndex)
  {
  }

  internal void CreateAllViews(Control parent, int handlesAcrossWidth)
  {
   var views = new ChannelHandleView[handlesAcrossWidth];

   // Each column gets handle index i + StartIndex, so with handlesAcrossWidth 5 and StartIndex 10
   // the cells cover indices 10 to 14; walking backwards fills the same slots as a forward loop
   // would.
   for (int i = handlesAcrossWidth - 1; i >= 0; i--)
   {
    views[i] = new ChannelHandleView(parent, this, Page, i + StartIndex, FollowCurrentPage, Controller.Programmers);
   }

   base.HandleViews = views;
  }

  /// <summary>
  /// Casts the base array back with as, so this is null until CreateAllViews has run or if the base
  /// holds another array type; DrawAllViews checks for that.
  /// </summary>
  public ChannelHandleView[] HandleViews => base.HandleViews as ChannelHandleView[];

  public void DrawAllViews(Graphics graphics)
  {
   try
   {
    if (HandleViews != null)
    {
     foreach (var handleView in HandleViews)
     {
      if (handleView != null)
      {
       handleView.DrawView(graphics);
      }
     }
    }
   }
   catch (Exception e)
   {
    // The exception is tagged with an extra Data entry and logged as critical, and drawing carries
    // on instead of the exception leaving the paint call.
    e.Data.Add("White box with red cross alert", "An exception was caught in ChannelHandleGroupView.DrawAllViews that would have broken the GDI drawing system. Report this error to Jordan Blake.");
    ExceptionManager.LogException(e, TraceEventType.Critical);
   }
  }
 }
}
