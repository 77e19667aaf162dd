using Weltezo.Menus;

namespace Weltezo.Screens.Layout.Wpf
{
  /// <summary>
  /// View model for modal style menus
  /// </summary>
  public class ModalMenuViewModel : WindowMenuViewModel
  {
    protected MenuItemViewModel mainPromptViewModel;

    /// <summary>
    /// Gets the main (font/title) prompt menu item.
    /// </summary>
    /// <value>The prompt menu item.</value>
    public MenuItem MainPrompt { get; protected set; }

    /// <summary>
    /// Gets the MenuPromptViewModel for the main prompt.
    /// </summary>
    /// <value>The MenuPromptViewModel.</value>
    public MenuItemViewModel MainPromptViewModel
    {
      get { return this.mainPromptViewModel; }
      protected set
      {
        if (value != this.mainPromptViewModel)
        {
          this.mainPromptViewModel = value;
          this.OnPropertyChanged("MainPromptViewModel");
        }
      }
    }


    /// <summary>
    /// The base update runs first so CurrentMenu and Stack are current before the main prompt is
    /// read from them.
    /// </summary>
    protected override void UpdateMenu()
    {
      base.UpdateMenu();

      // Update our main (font) prompt
      this.MainPrompt = this.CurrentMenu == null ? null : this.CurrentMenu.Prompt("main");

      // With no current menu, MainPrompt is null and SyncData receives null. The view model itself
      // is still created.
      this.MainPromptViewModel = this.CreateViewModel("MenuItemViewModel", this.Stack.Id, null);
      this.MainPromptViewModel.SyncData(this, null, this.MainPrompt, 0);
    }
  }
}
