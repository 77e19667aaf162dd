/*
 * Shows only the top window of a window stack, in a grid taken from the template, with window
 * furniture turned off. Each UpdateStack call copies the stack under its lock. It then reuses or
 * creates the control for the top window, ties that window to the one registered display, and
 * disposes the controls of every other tracked window. Errors during template application are
 * logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Screens.Layout.Stack;

namespace Weltezo.Screens.Layout.Wpf
{
  [TemplatePart(Name = "PART_displayGrid", Type = typeof(Grid))]
  public class SingleStackRegionControl : StackRegionControl
  {
    public SingleStackRegionControl(WindowStack stack, LoadedStackRegion region, bool groupOverlay, bool contextOverlay)
      : base(stack, region, groupOverlay, contextOverlay)
    { }

    public override void OnApplyTemplate()
    {
      try
      {
        base.OnApplyTemplate();

        // If the template has no PART_displayGrid, the cast gives null and the next line throws,
        // which the catch logs.
        this.DisplayGrid = this.Template.FindName("PART_displayGrid", this) as Grid;
        this.DisplayGrid.RowDefinitions.Clear();
        this.DisplayGrid.ColumnDefinitions.Clear();

        this.UpdateStack();
      }
      catch (Exception ex)
      {
        ExceptionManager.LogException(ex, TraceEventType.Error);
      }
    }

    public override void UpdateStack()
    {
      if ((this.DisplayGrid != null) && (this.TiedStack != null))
      {
        this.OpenOverlayMode = (this.TiedStack.OverlayMode == OverlayModes.OpenOverlayMode);
        this.ModalWarningMode = (this.TiedStack.OverlayMode == OverlayModes.ModalWarningMode);

        // Every shown window starts out stale. The top window's name is taken off this list, and
        // whatever is left gets disposed below.
        List<String> oldWindows = new List<String>(this.DisplayWindows.Keys);

        List<String> layoutStackSnapshot;
        // The copy is made under the stack's lock, so the steps below work on a fixed list even if
        // the stack changes meanwhile.
        lock (this.TiedStack.menuStackLock)
        {
          layoutStackSnapshot = new List<String>(this.TiedStack.Stack);
        }

        if (layoutStackSnapshot.Count > 0)
        {
          // Entry 0 is treated as the top of the stack and is the only window displayed.
          String topWindowName = layoutStackSnapshot[0];

          LayoutWindow topWindow = this.TiedStack.Library[topWindowName] as LayoutWindow;

          List<LoadedStackRegion> regions = this.TiedStack.GetRegisteredDisplayNames();
          // Zero displays and several displays both throw. When this runs from OnApplyTemplate,
          // the exception is logged there.
          if (regions.Count != 1)
          {
            throw new ApplicationException("SingleStackRegions must have one display");
          }
          this.TiedStack.SetWindowRegion(topWindow.Id, regions[0].Id, true);

          StackRegionWindowControl theWindow;
          if (this.DisplayWindows.TryGetValue(topWindowName, out theWindow))
          {
            oldWindows.Remove(topWindowName);
          }
          else
          {
            theWindow = this.CreateDisplayWindow(topWindow);
            this.DisplayGrid.Children.Add(theWindow);
          }
          
          // Active is also used to Focus
          theWindow.Active = true;
          oldWindows.Remove(topWindowName);
        }

        foreach (String clearWindowId in oldWindows)
        {
          if (this.DisplayWindows.ContainsKey(clearWindowId))
          {
            StackRegionWindowControl theWindow = this.DisplayWindows[clearWindowId];

            this.DisplayGrid.Children.Remove(theWindow);

            theWindow.Dispose();
            this.DisplayWindows.Remove(clearWindowId);
          }
        }
      }

      // This is raised even when the grid or the stack is missing.
      this.OnActiveWindowChanged();
    }

    /// <summary>
    /// Creates the display window.
    /// </summary>
    /// <param name="layoutWindow">The layout window.</param>
    /// <returns>StackRegionWindowControl.</returns>
    /// <remarks>If this is a SingleStackRegion window furniture is turned off</remarks>
    protected override StackRegionWindowControl CreateDisplayWindow(LayoutWindow layoutWindow)
    {
      StackRegionWindowControl window = base.CreateDisplayWindow(layoutWindow);
      
      window.WindowFurniture = false;

      return window;
    }
  }
}
