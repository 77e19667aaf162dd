using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using Weltezo.Screens.Layout.Stack;

namespace Weltezo.Screens.Layout.Wpf
{
  /// <summary>
  /// WpfScreenViewHelper builds the WPF controls of a ScreenView from its current screen layout:
  /// rows and columns become ScreenPanel grids, scrolls become ScreenScrolls and stack regions
  /// become StackRegionControls.
  /// </summary>
  internal class WpfScreenViewHelper : ScreenViewHelper<FrameworkElement, ScreenPanel, ScreenScroll>
  {
    internal WpfScreenViewHelper(ScreenView parent)
      : base(parent)
    {
    }

    /// <summary>
    /// Gets or sets the dispatcher of the view's thread; the controls are built there.
    /// </summary>
    public Dispatcher Dispatcher { get; set; }

    /// <summary>
    /// Sets the layout at once on the view's thread; from any other thread it is queued there.
    /// </summary>
    public override void SetScreenLayout()
    {
      if (this.Dispatcher == null || this.Dispatcher.CheckAccess())
      {
        this.DoSetScreenLayout();
      }
      else
      {
        this.Dispatcher.BeginInvoke(this.SetScreenLayoutDelegate);
      }
    }

    protected override Guid? GetTag(FrameworkElement control)
    {
      return control.Tag as Guid?;
    }

    protected override void SetTag(FrameworkElement control, Guid guid)
    {
      control.Tag = guid;
    }

    protected override void UpdateScreenView(ScreenLayoutInfoNode parentNode, FrameworkElement screenViewControl, ScreenLayoutSection content)
    {
      // The section's content is the view's one child.
      ScreenView targetScreenView = screenViewControl as ScreenView;
      if (targetScreenView != null && targetScreenView.Content is FrameworkElement)
      {
        this.UpdateLayoutSection(content, parentNode.FirstChild(), (FrameworkElement)targetScreenView.Content);
      }
    }

    protected override void ClearControlContent(FrameworkElement parentControl)
    {
      // A ScreenView keeps its identity and loses its content; any other control is disposed.
      ScreenView screen = parentControl as ScreenView;
      IDisposable disposable = (screen != null ? screen.Content : parentControl) as IDisposable;
      if (screen != null)
      {
        screen.Content = null;
      }
      if (disposable != null)
      {
        disposable.Dispose();
      }
    }

    protected override FrameworkElement UpdateControlContent(FrameworkElement parentControl, FrameworkElement newControl)
    {
      // For a ScreenView, the new control becomes its content; otherwise it replaces the old one.
      ScreenView screen = parentControl as ScreenView;
      if (screen != null)
      {
        screen.Content = newControl;
        return screen;
      }
      return newControl;
    }

    protected override void ClearPanelLayoutStyleInfo(ScreenPanel panel, PanelOrientation orientation)
    {
      // Rows are stacked down column 0 and columns across row 0, as in AddContentToPanel.
      if (orientation == PanelOrientation.Row)
      {
        panel.RowDefinitions.Clear();
      }
      else
      {
        panel.ColumnDefinitions.Clear();
      }
    }

    protected override FrameworkElement GetPanelChild(ScreenPanel panel, PanelOrientation orientation, int index)
    {
      return orientation == PanelOrientation.Row ? panel.GetControlAtPosition(0, index) : panel.GetControlAtPosition(index, 0);
    }

    protected override void AddContentToPanel(ScreenPanel panel, PanelOrientation orientation, int index, FrameworkElement contentControl)
    {
      if (orientation == PanelOrientation.Row)
      {
        panel.Add(contentControl, 0, index);
      }
      else
      {
        panel.Add(contentControl, index, 0);
      }
    }

    protected override void SetPanelRowStyle(ScreenPanel panel, int index, ScreenLayoutRow row)
    {
      // Definitions are appended, so rows are styled in order after ClearPanelLayoutStyleInfo.
      panel.RowDefinitions.Add(new RowStyleWrapper(row.GetStyle(this.CurrentMenuLayoutExtension, this.ScreenGroup, this.ScreenIndex)));
    }

    protected override void SetColumnStyle(ScreenPanel panel, int index, ScreenLayoutColumn column)
    {
      panel.ColumnDefinitions.Add(new ColumnStyleWrapper(column.GetStyle(this.CurrentMenuLayoutExtension, this.ScreenGroup, this.ScreenIndex)));
    }

    protected override void RemovePanelChild(ScreenPanel panel, FrameworkElement control)
    {
      panel.Remove(control);
    }

    protected override bool ArePanelColumnsReadOnly(ScreenPanel panel)
    {
      return false;
    }

    protected override IScreenControl CreateStackRegionControl(IScreenControl screenControl, ScreenLayoutStackRegion stackRegion)
    {
      // A single-window region shows only the top window of its stack, without window furniture.
      LoadedStackRegion region = new LoadedStackRegion(stackRegion);
      if (stackRegion.Mode == Mode.SingleWindow)
      {
        return new SingleStackRegionControl(stackRegion.Stack, region, stackRegion.GroupOverlay, stackRegion.ContextOverlay);
      }
      return new StackRegionControl(stackRegion.Stack, region, stackRegion.GroupOverlay, stackRegion.ContextOverlay);
    }

    protected override FrameworkElement CreateErrorPlaceholderControl(ScreenLayoutRegion region, string errorMessage)
    {
      string text;
      if (!String.IsNullOrEmpty(errorMessage))
      {
        text = errorMessage;
      }
      else if (region != null)
      {
        text = "Error\n" + region.Id + "\nHas No Definition";
      }
      else
      {
        text = "Error\nNull region\nUse the Empty Control";
      }

      return new Border
      {
        Background = Brushes.Black,
        BorderBrush = Brushes.White,
        BorderThickness = new Thickness(1),
        Child = new TextBlock
        {
          Text = text,
          Foreground = Brushes.White,
          TextAlignment = TextAlignment.Center,
          TextWrapping = TextWrapping.Wrap,
          VerticalAlignment = VerticalAlignment.Center
        }
      };
    }

    protected override void SetMargin(ScreenLayoutRegion region, FrameworkElement control)
    {
      // "5" gives 5 on every side, "4,2,4,2" left, top, right, bottom; no margin means zero.
      control.Margin = String.IsNullOrEmpty(region.Margin)
        ? new Thickness(0)
        : (Thickness)new ThicknessConverter().ConvertFromString(null, CultureInfo.InvariantCulture, region.Margin);
    }

    protected override void SetRowColumnSpan(ScreenLayoutSection section, FrameworkElement control)
    {
      // As on the other back ends, each section takes one cell.
    }

    protected override ScreenPanel CreatePanel()
    {
      return new ScreenPanel { Margin = new Thickness(0) };
    }

    protected override ScreenScroll CreateScroll(FrameworkElement content, ScrollBarVisibility verticalScroll, ScrollBarVisibility horizontalScroll)
    {
      // The layout's scroll bar modes have the same names as WPF's.
      return new ScreenScroll
      {
        Content = content,
        VerticalScrollBarVisibility = (System.Windows.Controls.ScrollBarVisibility)Enum.Parse(typeof(System.Windows.Controls.ScrollBarVisibility), verticalScroll.ToString()),
        HorizontalScrollBarVisibility = (System.Windows.Controls.ScrollBarVisibility)Enum.Parse(typeof(System.Windows.Controls.ScrollBarVisibility), horizontalScroll.ToString())
      };
    }
  }
}
