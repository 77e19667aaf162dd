/*
 * A skinnable touch control that builds a seven-item window menu view model, uses it as its data
 * context, and routes the SelectMenuItem command to it through a shared invoke queue. Layout
 * property changes come in through OnPropertyChanged, which moves them onto the UI thread. From
 * there it sets the menu manager, resolves a stack by id, takes a stack directly, or changes the
 * item count. The menu manager must be set before a stack id.
 */
namespace Weltezo.Screens.Touch {
  using System;
  using System.Windows;
  using System.Windows.Input;
  using Weltezo.Screens.Layout;
  using Weltezo.Screens.Layout.Wpf;
  using Weltezo.Menus;
  using Weltezo.General.Utilities;
  using Weltezo.General.ExceptionHandling;


  /// <summary>
  /// The menu view shows the contents of a touch menu stack.
  /// </summary>
  [Weltezo.Screens.Layout.LayoutControl("MenuView")]
  public class MenuView : SkinableScreenControl {


    #region CONSTRUCTORS

    static MenuView() {
      // Points the default style key at MenuView, so WPF looks up this type's own theme style.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuView), new FrameworkPropertyMetadata(typeof(MenuView)));
    }

    public MenuView() {
      // BuildViewModel is virtual and runs here before any derived constructor body, so an
      // override cannot rely on fields that a subclass sets in its constructor.
      ViewModel = BuildViewModel();
      DataContext = ViewModel;

      CommandBindings.Add(new CommandBinding(SelectMenuItem, SelectMenuItemExecuted));

      RegisterInterfaces();
    }
    #endregion

    #region COMMANDS


    public static RoutedUICommand SelectMenuItem = new RoutedUICommand("Select Menu Item", "SelectMenuItem", typeof(MenuView));

    #endregion

    #region COMMAND EVENT HANDLERS


    public virtual void SelectMenuItemExecuted(object sender, ExecutedRoutedEventArgs e) {
      if (e.Parameter is MenuItemViewModel me) {
        // Only MenuItemViewModel parameters are handled, and the item is selected by its index
        // through the queue.
        menuItemSelectQueue.Invoke(() => ViewModel.SelectItem(me.Index));
      }
    }
    #endregion

    #region FIELDS

    private MenuManager menu;


    /// <summary>
    /// The queue is static, so every MenuView instance shares one queue for item selections.
    /// </summary>
    protected static InvokeQueue menuItemSelectQueue = new InvokeQueue();

    #endregion

    #region PROPERTIES


    public MenuManager Menu {
      get { return menu; }
      set { menu = value; }
    }


    protected WindowMenuViewModel ViewModel { get; private set; }
    #endregion

    #region PUBLIC METHODS

    public override void Dispose() {
      try {
        if (ViewModel != null) {
          ViewModel.Dispose();
          ViewModel = null;
        }
      }
      finally {
        base.Dispose();
      }
    }
    #endregion

    #region PROTECTED METHODS

    protected virtual void SetMenuStack(MenuStack menuStack) {
      Menu = menuStack?.MenuSystem;

      if (ViewModel != null) {
        // Menu is updated first, so the touch stack passed here comes from the new stack's menu
        // system. A null stack clears both.
        ViewModel.SetMenuStacks(menuStack, Menu?.TouchStack);
      }
    }


    protected virtual WindowMenuViewModel BuildViewModel() {
      return new WindowMenuViewModel {
        NumberOfItems = 7
      };
    }


    protected virtual void RegisterInterfaces() {

    }

    protected override void OnPropertyChanged(ActionParameterChangedEventArgs e) {
      try {
        if (Dispatcher.CheckAccess()) {
          base.OnPropertyChanged(e);

          switch (e.PropertyId) {
            case "MenuManager":
              Menu = e.NewValue as MenuManager;
              break;

            case "MenuStackId":
              if (Menu == null) {
                // Stack ids are looked up in Menu.Stacks, so the MenuManager property must arrive
                // first. The exception thrown here is caught below and logged.
                throw new InvalidOperationException("You must set the menu manager first before assigning a stack id.");
              }
              var stackId = (string)e.NewValue;
              // A null or empty id clears the stack instead of looking it up.
              SetMenuStack(string.IsNullOrEmpty(stackId) ? null : Menu.Stacks[stackId]);
              break;

            case "MenuStack":
              SetMenuStack(e.NewValue as MenuStack);
              break;

            case "NumberOfItems":
              ViewModel.NumberOfItems = (int)e.NewValue;
              break;

          }
        }
        else {
          // When called off the UI thread, the same method is queued on the dispatcher and runs
          // again there, taking the first branch.
          Dispatcher.BeginInvoke(new OnPropertyChangedHandler(OnPropertyChanged), e);
        }
      }
      catch (Exception ex) {
        // Exceptions are logged and not rethrown, so a bad property value does not break the
        // caller.
        ex.LogException();
      }
    }
    #endregion
  }
}
