/*
 * Contract for intensity-view channel renderers: the owner sets the client rectangle and requests
 * drawing onto a Graphics.
 */
using Weltezo.Titan.Controllers.HandleObserver;

using System;
using System.Drawing;
using System.Windows.Forms;

namespace Weltezo.Screens.Gdi.IntensityView
{
  public interface IChannelHandleRenderer : IHandleRenderer, IDisposable
  {
    void DrawControl(Graphics graphics);

    void SetClientRectangle(RectangleF ClientRectangle);
  }
}
