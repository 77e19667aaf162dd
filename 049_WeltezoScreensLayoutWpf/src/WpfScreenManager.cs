using System.Windows.Media;

using Weltezo.Menus;
using Weltezo.Screens.Layout.Stack;

namespace Weltezo.Screens.Layout.Wpf
{
  /// <summary>
  /// WpfScreenManager keeps the WPF screens, each a WpfScreenView in its own window, and gives the
  /// menu system the window stacks that their stack regions show.
  /// </summary>
  public class WpfScreenManager : ScreenManager<WpfScreenView, ScreenControl>
  {
    /// <summary>
    /// The id of the window stack that stack regions show unless their layout names another.
    /// </summary>
    public const string MainWindowStackId = "mainWindowStack";

    public WpfScreenManager()
    {
      // Layouts that name "Blank" get a DefaultScreenControl.
      AddControl<DefaultScreenControl>(new ScreenControlFactory<DefaultScreenControl>());
    }

    /// <summary>
    /// Gets or sets the icon of the screens' windows; it applies to screens added afterwards.
    /// </summary>
    public ImageSource Icon { get; set; }

    /// <summary>
    /// Adds a screen in a window of its own.
    /// </summary>
    /// <param name="panelId">The id of the panel the screen belongs to.</param>
    /// <param name="group">The screen group name.</param>
    /// <param name="index">The index in the screen group.</param>
    /// <param name="caption">The window title.</param>
    /// <param name="width">The window width.</param>
    /// <param name="height">The window height.</param>
    /// <param name="fullScreen">Whether the window fills the screen without a frame.</param>
    /// <param name="exitOnClose">Whether closing the window ends the program.</param>
    /// <returns>The new screen.</returns>
    public WpfScreenView AddScreen(int panelId, string group, int index, string caption, int width, int height, bool fullScreen, bool exitOnClose)
    {
      WpfScreenView view = new WpfScreenView(panelId, group, index, caption, width, height, fullScreen, exitOnClose, this.Icon);
      this.AddScreen(group, index, view);
      return view;
    }

    /// <summary>
    /// Registers, once per menu system, the window stack plugin (the stacks of the menus'
    /// windowStacks) and the primary window stack, which holds the window actions and is the shared
    /// stack. This runs before the menus load, so their windows find the stacks.
    /// </summary>
    protected override void SetMenuSystem(MenuManager value)
    {
      base.SetMenuSystem(value);

      if (value != null && value.PluginManager.GetPlugin(typeof(WindowStackMenuPlugin)) == null)
      {
        value.PluginManager.RegisterPlugin(new WindowStackMenuPlugin());

        PrimaryWindowStack mainStack = new PrimaryWindowStack(MainWindowStackId, value);
        value.RegisterStack(mainStack);
        SharedWindowStack.SharedStacks[MainWindowStackId] = mainStack;
        SharedWindowStack.SharedStack = mainStack;
      }
    }
  }
}
