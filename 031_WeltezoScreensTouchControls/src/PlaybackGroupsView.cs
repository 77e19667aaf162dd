/*
 * Shows the playback groups of a PlaybackGroupController as an observable list of models sorted by
 * user number. It tracks one selected group and turns touch commands and pane range selections
 * into menu-system events fired through ContextExecutor. Values arrive through OnPropertyChanged,
 * which moves them onto the UI thread and sends each one through a property setter. Those setters
 * recompute derived state: the effective button size from the global and local scales, the halo
 * from the display flag and halo choice, the drop visual from the drag state, and the view mode
 * from the options-pane flag. A settings menu stack is built when a MenuManager arrives and is
 * visible only while the options pane is open.
 */
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.Controls;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Weltezo.Screens.Touch.Controls
{
    [Weltezo.Screens.Layout.LayoutControl("PlaybackGroupsViewControl")]
    public class PlaybackGroupsView : SkinableScreenControl
    {
        /// <summary>
        /// Effective handle button size for the template; it is written by the GlobalHandleScale
        /// and LocalHandleScale setters rather than read from them.
        /// </summary>
        public static readonly DependencyProperty ButtonSizeProperty;

        /// <summary>
        /// One model per playback group handle, kept in step with the controller by FillModels.
        /// </summary>
        public static readonly DependencyProperty PlaybackGroupModelsProperty;

        /// <summary>
        /// The model whose TitanId matches SelectedPlaybackGroup, or null when nothing is selected
        /// or no model matches.
        /// </summary>
        public static readonly DependencyProperty SelectedPlaybackGroupModelProperty;

        /// <summary>
        /// Displayed mode, recomputed by UpdateViewMode: Options while ViewOptionsPane is true,
        /// otherwise UserViewMode.
        /// </summary>
        public static readonly DependencyProperty ViewModeProperty;

        /// <summary>
        /// Whether the options pane is open; each change runs OnViewOptionsPaneChanged.
        /// </summary>
        public static readonly DependencyProperty ViewOptionsPaneProperty;

        /// <summary>
        /// Settings menu for the selected group, created and disposed by the Menus setter.
        /// </summary>
        public static readonly DependencyProperty SettingsMenuViewModelProperty;

        /// <summary>
        /// Routed commands bound in the instance constructor to the matching Executed handlers
        /// below.
        /// </summary>
        public static RoutedUICommand SelectPlaybackGroup;
        public static RoutedUICommand AddPlaybackGroup;
        public static RoutedUICommand EditPlaybackGroup;
        public static RoutedUICommand SetOptionsView;

        /// <summary>
        /// Static delegate to the static PaneContainer_HandleRangeSelected, assigned in the static
        /// constructor so it can be attached as a routed event handler.
        /// </summary>
        public static RoutedEventHandler PaneContainer_HandleRangeSelectedHandler;

        // This ActionProvider is an object used to automatically receive information from and fire events to the Menu system.
        protected ActionProvider actionProvider = new ActionProvider();

        /// <summary>
        /// Menu stack id passed to CreateStack when the settings menu is built.
        /// </summary>
        private const string menuStackId = "Windows.HandleOptions";

        /// <summary>
        /// Serves as the group filter id for the settings stack and also as the action parameter
        /// name that carries a playback group handle. SettingsMenu_ItemsUpdated closes the options
        /// pane when the current menu's filter differs from it.
        /// </summary>
        private const string optionsFilter = "playbackGroup";

        /// <summary>
        /// Event ids registered in RegisterInterfaces and fired through ContextExecutor by the
        /// handlers below.
        /// </summary>
        private const string SelectHandleEventId = "PlaybackGroupsView.SelectHandle";
        private const string AddPlaybackGroupEventId = "PlaybackGroupsView.AddPlaybackGroup";
        private const string EditPlaybackGroupEventId = "PlaybackGroupsView.EditPlaybackGroup";
        private const string ForceSingularOptionsEventId = "PlaybackGroupsView.ForceSingularOptions";

        // Holds the Titan Menu Manager
        private MenuManager menus;

        /// <summary>
        /// Copied onto each model whenever FillModels updates it.
        /// </summary>
        private IconController iconController;

        /// <summary>
        /// Source of playback group handles; its count-changed event triggers a refill of the
        /// models.
        /// </summary>
        private PlaybackGroupController playbackGroupController;

        /// <summary>
        /// Backing field for SelectedPlaybackGroup; the handle it holds is flagged selected under
        /// the "PlaybackGroupsViewSelection" key.
        /// </summary>
        PlaybackGroupHandle selectedPlaybackGroup;

        // Holds the output status of the handles.
        Weltezo.Titan.Controllers.Handles.HandleController.HandleOperations operationMode;

        /// <summary>
        /// Handles currently being dragged; UpdateDropHandleView checks them for a PlaybackHandle.
        /// </summary>
        private IEnumerable<Weltezo.Titan.Controllers.Handles.Handle> sourceHandles;

        // The handle being dragged is currently being dropped, as the drag event will no longer fire.
        private bool pendingDrop;

        /// <summary>
        /// displayHalo and showHalo combine into haloView: haloView equals showHalo while
        /// displayHalo is true, and None otherwise.
        /// </summary>
        private bool displayHalo;
        private HandleHaloView showHalo;
        private HandleHaloView haloView;

        /// <summary>
        /// Both scales start at Large, which matches ButtonSize's default.
        /// </summary>
        private HandleButtonSize globalHandleScale = HandleButtonSize.Large;
        private HandleButtonSize localHandleScale = HandleButtonSize.Large;

        /// <summary>
        /// Mode chosen through the menu system, which takes effect whenever the options pane is
        /// closed.
        /// </summary>
        private PlaybackGroupsViewMode userViewMode = PlaybackGroupsViewMode.All;

        static PlaybackGroupsView()
        {
            // Register the default style for this control
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PlaybackGroupsView), new FrameworkPropertyMetadata(typeof(PlaybackGroupsView)));

            // The Large default matches the initial values of both scale fields, so ButtonSize
            // agrees with them before any scale arrives.
            ButtonSizeProperty = DependencyProperty.Register("ButtonSize", typeof(HandleButtonSize), typeof(PlaybackGroupsView), new PropertyMetadata(HandleButtonSize.Large));

            PlaybackGroupModelsProperty = DependencyProperty.Register("PlaybackGroupModels", typeof(ObservableCollection<PlaybackGroupsViewPlaybackGroupModel>), typeof(PlaybackGroupsView), new PropertyMetadata(new ObservableCollection<PlaybackGroupsViewPlaybackGroupModel>()));
            SelectedPlaybackGroupModelProperty = DependencyProperty.Register("SelectedPlaybackGroupModel", typeof(PlaybackGroupsViewPlaybackGroupModel), typeof(PlaybackGroupsView), new PropertyMetadata(null));

            ViewModeProperty = DependencyProperty.Register("ViewMode", typeof(PlaybackGroupsViewMode), typeof(PlaybackGroupsView), new PropertyMetadata(PlaybackGroupsViewMode.All));

            // The change callback keeps ViewMode, the renderer event and the settings menu's
            // visibility in step with the pane flag.
            ViewOptionsPaneProperty = DependencyProperty.Register("ViewOptionsPane", typeof(bool), typeof(PlaybackGroupsView), new PropertyMetadata(false, OnViewOptionsPaneChanged));
            SettingsMenuViewModelProperty = DependencyProperty.Register("SettingsMenuViewModel", typeof(WindowTouchMenuViewModel), typeof(PlaybackGroupsView), new UIPropertyMetadata(null));

            // Create the routed commands
            SelectPlaybackGroup = new RoutedUICommand("SelectPlaybackGroup", "SelectPlaybackGroup", typeof(PlaybackGroupsView));
            AddPlaybackGroup = new RoutedUICommand("AddPlaybackGroup", "AddPlaybackGroup", typeof(PlaybackGroupsView));
            EditPlaybackGroup = new RoutedUICommand("EditPlaybackGroup", "EditPlaybackGroup", typeof(PlaybackGroupsView));
            SetOptionsView = new RoutedUICommand("SetOptionsView", "SetOptionsView", typeof(PlaybackGroupsView));

            PaneContainer_HandleRangeSelectedHandler = PaneContainer_HandleRangeSelected;
        }

        /// <summary>
        /// Commands are bound per instance. Setting DataContext to the control itself lets template
        /// bindings resolve against its own dependency properties.
        /// </summary>
        public PlaybackGroupsView()
        {
            // Each instance gets its own collection; the registered default is shared by all views.
            PlaybackGroupModels = new ObservableCollection<PlaybackGroupsViewPlaybackGroupModel>();
            RegisterInterfaces();

            // Add command bindings
            this.CommandBindings.Add(
            new CommandBinding(SelectPlaybackGroup, SelectPlaybackGroupExecuted));
            this.CommandBindings.Add(
            new CommandBinding(AddPlaybackGroup, AddPlaybackGroupExecuted));
            this.CommandBindings.Add(
            new CommandBinding(EditPlaybackGroup, EditPlaybackGroupExecuted));
            this.CommandBindings.Add(
            new CommandBinding(SetOptionsView, SetOptionsViewExecuted));

            DataContext = this;
        }

        /// <summary>
        /// Registers each event id with the action provider; the four PlaybackGroupsView ids are
        /// the ones this control's handlers fire.
        /// </summary>
        private void RegisterInterfaces()
        {
            Provider.TryRegisterEvent("MenuItemModels.BeginEditMenuProperty");
            Provider.TryRegisterEvent("MenuItemModels.BeginEditTextMenuProperty");
            Provider.TryRegisterEvent("MenuItemModels.FinishEditMenuProperty");

            Provider.TryRegisterEvent(SelectHandleEventId);
            Provider.TryRegisterEvent(AddPlaybackGroupEventId);
            Provider.TryRegisterEvent(EditPlaybackGroupEventId);
            Provider.TryRegisterEvent(ForceSingularOptionsEventId);

            Provider.TryRegisterEvent("HandleOptions.ResetGroupFilter");
            Provider.TryRegisterEvent("HandleOptions.SetGroupFilter");
        }

        /// <summary>
        /// Assigning a new provider disposes the previous one first; Dispose assigns null to
        /// release the current one.
        /// </summary>
        protected ActionProvider Provider
        {
            get
            {
                return actionProvider;
            }

            set
            {
                if (actionProvider != null)
                    actionProvider.Dispose();
                actionProvider = value;
            }
        }

        /// <summary>
        /// Work runs only on the UI thread; a call from any other thread re-posts itself with
        /// BeginInvoke and returns. Each known PropertyId is routed through the matching public
        /// setter so its side effects run, while unknown ids reach only the base handler.
        /// </summary>
        protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                base.OnPropertyChanged(e);

                switch (e.PropertyId)
                {
                    case "MenuManager":
                        Menus = (MenuManager)e.NewValue;
                        break;

                    case "IconController":
                        this.IconController = (IconController)e.NewValue;
                        break;

                    case "PlaybackGroupController":
                        this.PlaybackGroupController = (PlaybackGroupController)e.NewValue;
                        break;

                    case "OperationMode":
                        OperationMode = (HandleController.HandleOperations)e.NewValue;
                        break;

                    case "SourceHandles":
                        SourceHandles = (IEnumerable<Handle>)e.NewValue;
                        break;

                    case "PendingDrop":
                        this.PendingDrop = (bool)e.NewValue;
                        break;

                    case "DisplayHalo":
                        this.DisplayHalo = (bool)e.NewValue;
                        break;

                    case "ShowHalo":
                        this.ShowHalo = (HandleHaloView)e.NewValue;
                        break;

                    case "HandleButtonScale":
                        this.GlobalHandleScale = (HandleButtonSize)e.NewValue;
                        break;

                    case "LocalHandleButtonScale":
                        this.LocalHandleScale = (HandleButtonSize)e.NewValue;
                        break;

                    case "SelectedPlaybackGroup":
                        this.SelectedPlaybackGroup = (PlaybackGroupHandle)e.NewValue;
                        break;

                    // Only a null context group closes the options pane; a non-null value is
                    // ignored here.
                    case "OptionsContextPlaybackGroup":
                        if (e.NewValue == null)
                            ViewOptionsPane = false;
                        break;

                    case "ViewMode":
                        this.UserViewMode = (PlaybackGroupsViewMode)e.NewValue;
                        break;
                }
            }
            else
            {
                _ = Dispatcher.BeginInvoke(new Action(() => OnPropertyChanged(e)));
            }
        }

        /// <summary>
        /// A change tears down the old settings menu (unsubscribe, dispose, clear) before building
        /// a new one. The new stack starts hidden and has the window menu pushed before
        /// ItemsUpdated is subscribed. Assigning null leaves SettingsMenuViewModel null, which
        /// later methods check for.
        /// </summary>
        public MenuManager Menus
        {
            get
            {
                return menus;
            }
            set
            {
                if (menus != value)
                {
                    if (menus != null)
                    {
                        SettingsMenuViewModel.ItemsUpdated -= SettingsMenu_ItemsUpdated;

                        SettingsMenuViewModel.Dispose();
                        this.SettingsMenuViewModel = null;
                    }

                    menus = value;

                    if (menus != null)
                    {
                        SettingsMenuViewModel = new WindowTouchMenuViewModel { IsVisible = false };
                        SettingsMenuViewModel.CreateStack(menus, menuStackId);

                        PushWindowMenuForSelectedPlaybackGroup();

                        SettingsMenuViewModel.ItemsUpdated += SettingsMenu_ItemsUpdated;
                    }
                }
            }
        }

        public IconController IconController
        {
            get
            {
                return iconController;
            }
            set
            {
                if (iconController != value)
                {
                    _ = iconController;

                    iconController = value;

                    _ = iconController;
                }
            }
        }

        /// <summary>
        /// Moves the count-changed subscription from the old controller to the new one and clears
        /// the new controller's selected group. The models are then refilled, and a null controller
        /// empties them.
        /// </summary>
        public PlaybackGroupController PlaybackGroupController
        {
            get
            {
                return playbackGroupController;
            }
            set
            {
                if (playbackGroupController != value)
                {
                    if (playbackGroupController != null)
                        playbackGroupController.PlaybackGroupCountChanged -= PlaybackGroupController_PlaybackGroupCountChanged;

                    playbackGroupController = value;

                    if (playbackGroupController != null)
                    {
                        playbackGroupController.PlaybackGroupCountChanged += PlaybackGroupController_PlaybackGroupCountChanged;
                        playbackGroupController.ClearSelectedPlaybackGroup();
                    }

                    FillModels();
                }
            }
        }

        /// <summary>
        /// Queues the refill on the dispatcher instead of running it inside the controller's event.
        /// </summary>
        private void PlaybackGroupController_PlaybackGroupCountChanged(object sender, EventArgs eventArgs)
        {
            _ = Dispatcher.BeginInvoke(new Action(() => FillModels()));
        }

        /// <summary>
        /// Clears the selection flag on the old handle and sets it on the new one, then looks up
        /// the matching model by TitanId. It also re-pushes the window menu. While the options pane
        /// is open it tells the renderer, passing clearing as true when the selection became null.
        /// </summary>
        public PlaybackGroupHandle SelectedPlaybackGroup
        {
            get
            {
                return selectedPlaybackGroup;
            }
            set
            {
                if (selectedPlaybackGroup != value)
                {
                    if (selectedPlaybackGroup != null)
                        selectedPlaybackGroup.SetSelected("PlaybackGroupsViewSelection", false);

                    selectedPlaybackGroup = value;

                    if (selectedPlaybackGroup != null)
                    {
                        selectedPlaybackGroup.SetSelected("PlaybackGroupsViewSelection", true);
                        SelectedPlaybackGroupModel = PlaybackGroupModels.FirstOrDefault(pg => pg.TitanId == selectedPlaybackGroup.TitanId);
                    }
                    else
                        SelectedPlaybackGroupModel = null;

                    PushWindowMenuForSelectedPlaybackGroup();

                    // If we're in options mode, inform the Renderer.
                    if (ViewOptionsPane)
                        RaiseForceSingularOptionsMenuEvent(selectedPlaybackGroup == null);
                }
            }
        }

        /// <summary>
        /// Any change recomputes the drop visual. Leaving a drag by returning to none also forgets
        /// the dragged handles.
        /// </summary>
        public HandleController.HandleOperations OperationMode
        {
            get
            {
                return operationMode;
            }
            set
            {
                if (operationMode != value)
                {
                    operationMode = value;

                    // Returning to none clears the sources through the field, not the property,
                    // so UpdateDropHandleView runs once below rather than twice.
                    if (operationMode == HandleController.HandleOperations.none)
                        sourceHandles = null;

                    UpdateDropHandleView();
                }
            }
        }

        /// <summary>
        /// Any change of the dragged handles recomputes the drop visual.
        /// </summary>
        public IEnumerable<Handle> SourceHandles
        {
            get
            {
                return sourceHandles;
            }
            set
            {
                if (sourceHandles != value)
                {
                    sourceHandles = value;
                    UpdateDropHandleView();
                }
            }
        }

        /// <summary>
        /// Any change recomputes the drop visual; a pending drop keeps it shown even after the drag
        /// state has been cleared.
        /// </summary>
        public bool PendingDrop
        {
            get
            {
                return pendingDrop;
            }
            set
            {
                if (pendingDrop != value)
                {
                    pendingDrop = value;
                    UpdateDropHandleView();
                }
            }
        }

        /// <summary>
        /// Turning the halo off forces HaloView to None; turning it back on restores the current
        /// ShowHalo choice.
        /// </summary>
        public bool DisplayHalo
        {
            get
            {
                return displayHalo;
            }
            set
            {
                if (displayHalo != value)
                {
                    displayHalo = value;
                    HaloView = displayHalo ? ShowHalo : HandleHaloView.None;
                }
            }
        }

        /// <summary>
        /// The new choice takes effect only while DisplayHalo is true.
        /// </summary>
        public HandleHaloView ShowHalo
        {
            get
            {
                return showHalo;
            }
            set
            {
                if (showHalo != value)
                {
                    showHalo = value;
                    HaloView = DisplayHalo ? showHalo : HandleHaloView.None;
                }
            }
        }

        /// <summary>
        /// A change is pushed to every group model and to every playback handle view model inside
        /// each group.
        /// </summary>
        public HandleHaloView HaloView
        {
            get
            {
                return haloView;
            }
            set
            {
                if (haloView != value)
                {
                    haloView = value;
                    UpdateModelHaloView();
                }
            }
        }

        public HandleButtonSize GlobalHandleScale
        {
            get
            {
                return globalHandleScale;
            }
            set
            {
                if (globalHandleScale != value)
                {
                    globalHandleScale = value;
                    // A local scale overrides the global one unless it is Global. For example,
                    // local Global with global Large gives Large.
                    ButtonSize = (LocalHandleScale == HandleButtonSize.Global ? globalHandleScale : LocalHandleScale);
                }
            }
        }

        /// <summary>
        /// Uses the same rule as GlobalHandleScale: for example, local Small with global Large
        /// gives Small, and local Global with global Small gives Small.
        /// </summary>
        public HandleButtonSize LocalHandleScale
        {
            get
            {
                return localHandleScale;
            }
            set
            {
                if (localHandleScale != value)
                {
                    localHandleScale = value;
                    ButtonSize = (LocalHandleScale == HandleButtonSize.Global ? GlobalHandleScale : localHandleScale);
                }
            }
        }

        /// <summary>
        /// A change is applied through UpdateViewMode, so it does not show while the options pane
        /// is open.
        /// </summary>
        public PlaybackGroupsViewMode UserViewMode
        {
            get
            {
                return userViewMode;
            }
            set
            {
                if (userViewMode != value)
                {
                    userViewMode = value;
                    UpdateViewMode();
                }
            }
        }

        public HandleButtonSize ButtonSize
        {
            get { return (HandleButtonSize)GetValue(ButtonSizeProperty); }
            set { SetValue(ButtonSizeProperty, value); }
        }

        public ObservableCollection<PlaybackGroupsViewPlaybackGroupModel> PlaybackGroupModels
        {
            get { return (ObservableCollection<PlaybackGroupsViewPlaybackGroupModel>)GetValue(PlaybackGroupModelsProperty); }
            set { SetValue(PlaybackGroupModelsProperty, value); }
        }

        public PlaybackGroupsViewPlaybackGroupModel SelectedPlaybackGroupModel
        {
            get { return (PlaybackGroupsViewPlaybackGroupModel)GetValue(SelectedPlaybackGroupModelProperty); }
            set { SetValue(SelectedPlaybackGroupModelProperty, value); }
        }

        public PlaybackGroupsViewMode ViewMode
        {
            get { return (PlaybackGroupsViewMode)GetValue(ViewModeProperty); }
            set { SetValue(ViewModeProperty, value); }
        }

        /// <summary>
        /// For example, with the pane open and UserViewMode All, ViewMode becomes Options; when the
        /// pane closes, it returns to All.
        /// </summary>
        private void UpdateViewMode()
        {
            ViewMode = ViewOptionsPane ? PlaybackGroupsViewMode.Options : UserViewMode;
        }

        public bool ViewOptionsPane
        {
            get { return (bool)GetValue(ViewOptionsPaneProperty); }
            set { SetValue(ViewOptionsPaneProperty, value); }
        }

        /// <summary>
        /// The mode is updated first. Opening the pane with a group selected tells the renderer
        /// (clearing false) and re-pushes the window menu, while opening it with no selection
        /// raises nothing. Closing the pane always raises the event with clearing set to true.
        /// </summary>
        private static void OnViewOptionsPaneChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var playbackGroupsView = (PlaybackGroupsView)sender;
            playbackGroupsView.UpdateViewMode();

            if (playbackGroupsView.ViewOptionsPane)
            {
                // Are we entering options mode? Inform the Renderer if a Playback Group is currently selected.
                if (playbackGroupsView.SelectedPlaybackGroup != null)
                {
                    playbackGroupsView.RaiseForceSingularOptionsMenuEvent(false);
                    playbackGroupsView.PushWindowMenuForSelectedPlaybackGroup();
                }
            }
            else
                playbackGroupsView.RaiseForceSingularOptionsMenuEvent(true);

            // The settings menu is visible exactly while the options pane is open.
            if (playbackGroupsView.SettingsMenuViewModel != null)
                playbackGroupsView.SettingsMenuViewModel.IsVisible = playbackGroupsView.ViewOptionsPane;
        }

        public WindowTouchMenuViewModel SettingsMenuViewModel
        {
            get { return (WindowTouchMenuViewModel)GetValue(SettingsMenuViewModelProperty); }
            set { SetValue(SettingsMenuViewModelProperty, value); }
        }

        /// <summary>
        /// Ignores any parameter that is not a group model. Otherwise the group's handle is sent
        /// both as a one-item "handles" list and under the filter parameter name.
        /// </summary>
        private void SelectPlaybackGroupExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Get the parameter
            var model = e.Parameter as PlaybackGroupsViewPlaybackGroupModel;
            if (model != null)
                ContextExecutor.BeginFireEvent(SelectHandleEventId, new ActionParameter("handles", model.Handle.ToEnumerable<Handle>()), new ActionParameter(optionsFilter, model.Handle));
        }

        private void AddPlaybackGroupExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ContextExecutor.BeginFireEvent(AddPlaybackGroupEventId);
        }

        private void EditPlaybackGroupExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Passes the currently selected group handle, whatever its value, as the "handle"
            // parameter.
            ContextExecutor.BeginFireEvent(EditPlaybackGroupEventId, new ActionParameter("handle", SelectedPlaybackGroup));
        }

        /// <summary>
        /// Only a bool parameter changes the pane; any other parameter is ignored.
        /// </summary>
        private void SetOptionsViewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            object parameter = e.Parameter;

            if (parameter is bool)
            {
                var viewOptionsPane = (bool)parameter;
                ViewOptionsPane = viewOptionsPane;
            }
        }

        /// <summary>
        /// Order matters here. Menus is cleared first, which disposes the settings menu, so
        /// clearing the selection afterwards finds no menu to push to. Clearing the selection also
        /// removes the selection flag from the handle. Clearing the controller then unsubscribes
        /// from its event and empties the models again.
        /// </summary>
        public override void Dispose()
        {
            Provider = null;
            Menus = null;

            PlaybackGroupModels.DisposeAndClear();

            SelectedPlaybackGroup = null;

            PlaybackGroupController = null;

            base.Dispose();
        }

        #region Utility

        /// <summary>
        /// Handles are sorted by UserNumber (for example 3, 1, 2 becomes 1, 2, 3) and handed to
        /// SyncModels with a callback. The callback writes the current icon controller, halo view
        /// and handle onto a model. With no controller, the models are disposed and cleared.
        /// </summary>
        private void FillModels()
        {
            if (PlaybackGroupController != null)
            {
                PlaybackGroupModels.SyncModels(source: PlaybackGroupController.GetAllPlaybackGroupHandles().OrderBy(h => h.UserNumber), updateModel: (handle, model) =>
                {
                    model.IconController = IconController;
                    model.ShowHalo = HaloView;
                    model.Handle = handle;
                });
            }
            else
                PlaybackGroupModels.DisposeAndClear();
        }
        
        /// <summary>
        /// Writes the current HaloView to each group model and to each playback handle view model
        /// it holds.
        /// </summary>
        private void UpdateModelHaloView()
        {
            foreach (PlaybackGroupsViewPlaybackGroupModel playbackGroup in PlaybackGroupModels)
            {
                playbackGroup.ShowHalo = HaloView;

                // Update the playback associated with this group.
                foreach (HandleViewModel handleViewModel in playbackGroup.PlaybackHandleViewModels)
                    handleViewModel.ShowHalo = HaloView;
            }
        }

        #endregion

        #region Drag Operation
        
        /// <summary>
        /// For example, a move or copy whose sources include a PlaybackHandle shows the drop target
        /// on every group. The same sources with any other operation hide it, and a pending drop
        /// shows it regardless of the sources.
        /// </summary>
        private void UpdateDropHandleView()
        {
            // Determine if we're dragging off a Playback and
            // if we're in a valid Drag mode.
            bool show = (PendingDrop || (SourceHandles != null &&
                         SourceHandles.Any(h => h is PlaybackHandle) &&
                        (OperationMode == HandleController.HandleOperations.move ||
                         OperationMode == HandleController.HandleOperations.copy))
                        );

            // Show/Hide the Drop Visual across all groups.
            foreach (PlaybackGroupsViewPlaybackGroupModel playbackGroup in PlaybackGroupModels)
                playbackGroup.ShowDropHandle = show;
        }
        #endregion
        
        #region Settings Menu

        /// <summary>
        /// Applies the playback-group filter to the settings stack, fires the menu system's
        /// finish-edit event through Menus.Executor and closes all other pop-ups. It does nothing
        /// until a settings menu exists.
        /// </summary>
        protected void SyncOptionFilters()
        {
            if (SettingsMenuViewModel != null)
            {
                SettingsMenuViewModel.SetStackGroupFilter(optionsFilter);

                Menus.Executor.BeginFireEvent("MenuItemModels.FinishEditMenuProperty");
                SettingsMenuViewModel.CloseAllOtherPopUps(null);
            }
        }

        /// <summary>
        /// Pushes or raises the handle options window menu on the settings stack and then
        /// re-applies the filters; it does nothing without a settings menu.
        /// </summary>
        private void PushWindowMenuForSelectedPlaybackGroup()
        {
            if (SettingsMenuViewModel != null)
            {
                SettingsMenuViewModel.Stack.PushOrRaise("Expert.HandleOptions.Window");
                SyncOptionFilters();
            }
        }

        /// <summary>
        /// The check runs later on the dispatcher. If the pane is open and the current menu no
        /// longer carries the playback-group filter, the pane is closed, which hides the menu and
        /// raises the clearing event through OnViewOptionsPaneChanged.
        /// </summary>
        private void SettingsMenu_ItemsUpdated(object sender, EventArgs e)
        {
            // if we're in option mode, look at the stack
            _ = Dispatcher.BeginInvoke(new Action(() =>
            {
                if (ViewOptionsPane && SettingsMenuViewModel.Stack.CurrentMenu.GroupFilterId != optionsFilter)
                    ViewOptionsPane = false;
            }));
        }

        /// <summary>
        /// Sends the selected group and the clearing flag; true means the renderer should drop the
        /// singular options state.
        /// </summary>
        private void RaiseForceSingularOptionsMenuEvent(bool clearing)
        {
            ContextExecutor.BeginFireEvent(ForceSingularOptionsEventId, new ActionParameter(optionsFilter, SelectedPlaybackGroup), new ActionParameter("clearing", clearing));
        }


        // Called when a group of handles are selected by the user.
        public static void PaneContainer_HandleRangeSelected(object sender, RoutedEventArgs e)
        {
            var args = e as HandleRangeSelectionRoutedEventArgs;
            if (args != null && !args.Preview)
            {
                var paneContainer = sender as PaneContainer;
                if (paneContainer != null && args != null)
                {
                    PlaybackGroupsView handlesView = paneContainer.FindVisualParent<PlaybackGroupsView>();
                    PlaybackGroupsViewPlaybackGroupModel playbackGroup = (PlaybackGroupsViewPlaybackGroupModel)paneContainer.Tag;

                    IEnumerable<Weltezo.Titan.Controllers.Handles.Handle> handleList = args.HandleList;
                    handlesView.PaneContainer_HandleRangeSelected(playbackGroup, handleList ?? args.EndHandle.ToEnumerable<Weltezo.Titan.Controllers.Handles.Handle>());
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Fires the select event with the chosen handles and the owning group's handle under the
        /// filter parameter name.
        /// </summary>
        private void PaneContainer_HandleRangeSelected(PlaybackGroupsViewPlaybackGroupModel playbackGroup, IEnumerable<Weltezo.Titan.Controllers.Handles.Handle> handle)
        {
            ContextExecutor.BeginFireEvent(SelectHandleEventId, new ActionParameter("handles", handle), new ActionParameter(optionsFilter, playbackGroup.Handle));
        }
        #endregion
    }
}
