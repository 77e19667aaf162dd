using System;
using System.Windows;
using System.Windows.Media;

namespace Weltezo.Screens.Layout.Wpf
{
  /// <summary>
  /// A top-level WPF screen: a ScreenView shown in a window of its own. WpfScreenManager creates one
  /// per screen; while it lives it is listed in ScreenView.Screens.
  /// </summary>
  public class WpfScreenView : ScreenView, IScreenView
  {
    private readonly Window window;

    /// <summary>
    /// Initializes a new instance of the <see cref="WpfScreenView"/> class.
    /// </summary>
    /// <param name="panelId">The id of the panel the screen belongs to.</param>
    /// <param name="group">The screen group.</param>
    /// <param name="index">The index in the screen group.</param>
    /// <param name="caption">The window title.</param>
    /// <param name="width">The window width.</param>
    /// <param name="height">The window height.</param>
    /// <param name="fullScreen">Whether the window fills the screen without a frame.</param>
    /// <param name="exitOnClose">Whether closing the window ends the program.</param>
    /// <param name="icon">The window icon.</param>
    public WpfScreenView(int panelId, string group, int index, string caption, int width, int height, bool fullScreen, bool exitOnClose, ImageSource icon)
      : base(panelId, group, index)
    {
      this.window = new Window { Title = caption, Width = width, Height = height, Icon = icon, Content = this };
      if (fullScreen)
      {
        this.window.WindowStyle = WindowStyle.None;
        this.window.ResizeMode = ResizeMode.NoResize;
        this.window.WindowState = WindowState.Maximized;
      }
      if (exitOnClose)
      {
        this.window.Closed += this.Window_Closed;
      }
      RegisterView(this);
    }

    private void Window_Closed(object sender, EventArgs e)
    {
      Application.Current?.Shutdown();
    }

    /// <summary>
    /// Shows the window with the current layout.
    /// </summary>
    public new void Show()
    {
      this.SetScreenLayout();
      this.window.Show();
    }

    /// <summary>
    /// Removes the screen from ScreenView.Screens and closes its window; this does not end the program.
    /// </summary>
    public new void Dispose()
    {
      DeRegisterView(this);
      this.window.Closed -= this.Window_Closed;
      this.window.Close();
      base.Dispose();
    }
  }
}
