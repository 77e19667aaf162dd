/*
 * A ScrollViewer that acts as a screen panel. It holds a map from integers to area Guids and, when
 * disposed, disposes its content if that content is disposable.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Weltezo.Screens.Layout.Wpf
{
  public class ScreenScroll : ScrollViewer, IDisposable, IScreenPanel
  {
    #region Fields


    private bool isDisposed;
    private Dictionary<int, Guid> areaIds = new Dictionary<int, Guid>();

    #endregion Fields
    public Dictionary<int, Guid> AreaIds
    {
      get { return this.areaIds; }
      set { this.areaIds = value; }
    }

    #region IDisposable Members

    public bool IsDisposed
    {
      get { return this.isDisposed; }
    }

    public virtual void Dispose()
    {
      if (this.Content is IDisposable)
      {
        ((IDisposable)this.Content).Dispose();
      }
      // The flag is set even when the content was not disposable, so it only records that Dispose
      // ran.
      this.isDisposed = true;
    }

    #endregion IDisposable Members Methods
  }
}
