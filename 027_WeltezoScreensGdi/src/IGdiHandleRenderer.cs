/*
 * Contract for GDI handle renderers: the owner sets the client rectangle, requests drawing onto a
 * Graphics and reports selection changes.
 */
using Weltezo.Titan.Controllers.HandleObserver;

using System;
using System.Drawing;
using System.Windows.Forms;

namespace Weltezo.Screens.Gdi
{
  public interface IGdiHandleRenderer : IHandleRenderer, IDisposable
  {
    void DrawControl(Graphics graphics);

    void SetClientRectangle(RectangleF ClientRectangle);

    void SelectedStateChanged();
  }
}
