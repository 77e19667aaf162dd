using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Weltezo.Screens.Layout.Wpf
{
  public class ScreenPanel : Grid, IDisposable, IScreenPanel
  {
    #region Fields

    private bool isDisposed;
    private Dictionary<int, Guid> areaIds = new Dictionary<int, Guid>();

    #endregion Fields

    /// <summary>
    /// Initializes a new instance of the <see cref="ScreenPanel" /> class.
    /// </summary>
    public ScreenPanel()
    {
    }

    /// <summary>
    /// Gets or sets the area ids.
    /// </summary>
    /// <value>The area ids.</value>
    public Dictionary<int, Guid> AreaIds
    {
      get { return this.areaIds; }
      set { this.areaIds = value; }
    }

    /// <summary>
    /// Adds the specified control.
    /// </summary>
    /// <param name="control">The control.</param>
    /// <param name="column">The column.</param>
    /// <param name="row">The row.</param>
    public void Add(FrameworkElement control, int column, int row)
    {
      // The cell is set before the control is added, so it is placed in the right cell on the
      // first layout pass.
      Grid.SetColumn(control, column);
      Grid.SetRow(control, row);
      this.Children.Add(control);
    }

    /// <summary>
    /// Removes the specified control.
    /// </summary>
    /// <param name="control">The control.</param>
    public void Remove(FrameworkElement control)
    {
      // The removed control is disposed here, so callers must not add it again.
      this.Children.Remove(control);
      if (control is IDisposable)
      {
        ((IDisposable)control).Dispose();
      }
    }


    /// <summary>
    /// Gets the control at the specified position.
    /// </summary>
    /// <param name="column">The column.</param>
    /// <param name="row">The row.</param>
    /// <returns>The framework element at the specified pos. null if one does not exist.</returns>
    public FrameworkElement GetControlAtPosition(int column, int row)
    {
      // The first child in collection order wins. A control spanning several cells matches only at
      // its own row and column.
      foreach (FrameworkElement child in this.Children)
      {
        if (Grid.GetColumn(child) == column && Grid.GetRow(child) == row)
        {
          return child;
        }
      }

      // Null means the cell is empty.
      return null;
    }

    #region IDisposable Members

    public bool IsDisposed
    {
      get { return this.isDisposed; }
    }

    public virtual void Dispose()
    {
      // Children are disposed but left in the panel.
      foreach (FrameworkElement child in this.Children)
      {
        if (child is IDisposable)
        {
          ((IDisposable)child).Dispose();
        }

      }
      this.isDisposed = true;
    }

    #endregion IDisposable Members Methods
  }
}
