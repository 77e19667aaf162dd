/*
 * Presents set lists, the tracks of the selected set list, the tracks of a build-target list, and
 * the macros, workspace and notes of a context track, all held in bound observable collections.
 * Data comes from a SetListController and from per-handle info objects. Their change events are
 * queued onto the dispatcher, where UpdateSetList and UpdateMacroWorkspaceWindow rebuild the
 * collections. Touch gestures arrive as routed commands or selection changes and are turned into
 * named events fired through ContextExecutor instead of being applied here. External menu
 * properties pushed in through OnPropertiesChanged set the controller, edit mode, context set
 * list, context track, filter, drop zone and halos. The setters for Controller,
 * SelectedSetListInfo and BuildTargetInfo move event subscriptions so that only the current
 * objects are observed, and Dispose clears them to detach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls
{
  /// <summary>
  /// Set List playback control layout class.
  /// </summary>
  [LayoutControl("SetListViewControl")]
  [MenuProvider("SetListViewControl")]
  public class SetListViewControl : SkinableScreenControl
  {
    /// <summary>
    /// Backing field for Provider; assigning through the Provider setter disposes the instance held
    /// before the new one is stored.
    /// </summary>
    protected ActionProvider actionProvider = new ActionProvider();
    /// <summary>
    /// Lets UpdateBuildTarget queue itself onto the dispatcher with the same argument.
    /// </summary>
    public delegate void EventDelegate(EventArgs e);

    #region DependencyProperties

    /// <summary>
    /// The <see cref="TrackListProperty"/> property is the dependency property used
    /// for binding this control. The 
    /// <see cref="PropertyChangedCallback"/> does not have to be set to anything
    /// other than <c>NULL</c>, as nothing internal to the class needs this know
    /// when this property changes.
    /// </summary>
    public static readonly DependencyProperty TrackListProperty =
       DependencyProperty.Register("TrackList", typeof(ObservableCollection<TrackViewModel>), typeof(SetListViewControl), new UIPropertyMetadata((PropertyChangedCallback)null));

    /// <summary>
    /// Tracks of the build-target list, renumbered from 1 on each UpdateSetList; unlike TrackList
    /// it is not filtered and has no drop entry.
    /// </summary>
    public static readonly DependencyProperty BuildingTrackListProperty =
        DependencyProperty.Register("BuildingTrackList", typeof(ObservableCollection<TrackViewModel>), typeof(SetListViewControl), new PropertyMetadata(null));

    /// <summary>
    /// Every set list from the controller, followed by the shared drop-zone entry.
    /// </summary>
    public static readonly DependencyProperty SetListsProperty =
        DependencyProperty.Register("SetLists", typeof(ObservableCollection<SetListViewModel>), typeof(SetListViewControl), new PropertyMetadata());

    /// <summary>
    /// Context-track macros, minus any macro id that the selected set list also holds, which appear
    /// in SetListMacros instead.
    /// </summary>
    public static readonly DependencyProperty TrackMacrosProperty =
        DependencyProperty.Register("TrackMacros", typeof(ObservableCollection<HandleViewModel>), typeof(SetListViewControl), new PropertyMetadata(null));

    /// <summary>
    /// Macros of the selected set list, rebuilt together with TrackMacros in UpdateMacros.
    /// </summary>
    public static readonly DependencyProperty SetListMacrosProperty =
        DependencyProperty.Register("SetListMacros", typeof(ObservableCollection<HandleViewModel>), typeof(SetListViewControl), new PropertyMetadata(null));

    /// <summary>
    /// Holds at most one model: the context track's workspace, or nothing when the track has none.
    /// </summary>
    public static readonly DependencyProperty WorkspaceProperty =
    DependencyProperty.Register("Workspace", typeof(ObservableCollection<HandleViewModel>), typeof(SetListViewControl), new PropertyMetadata(null));

    /// <summary>
    /// Text of the note editor; UpdateNotesList fills it from the context track and KeypadInput
    /// edits it at the caret.
    /// </summary>
    public static readonly DependencyProperty NoteProperty =
        DependencyProperty.Register("Note", typeof(string), typeof(SetListViewControl), new UIPropertyMetadata(string.Empty));

    /// <summary>
    /// Entering edit mode focuses the editor; leaving it sends the note to the selected tracks.
    /// </summary>
    public static readonly DependencyProperty EditModeProperty =
        DependencyProperty.Register("EditMode", typeof(bool), typeof(SetListViewControl), new UIPropertyMetadata(false, OnEditModeChanged));

    /// <summary>
    /// Leaving build mode selects the build-target list in the controller and then clears the
    /// target.
    /// </summary>
    public static readonly DependencyProperty BuildModeProperty =
        DependencyProperty.Register("BuildMode", typeof(bool), typeof(SetListViewControl), new FrameworkPropertyMetadata(false, OnBuildModeChanged));

    #endregion

    #region RoutedCommands

    /// <summary>
    /// Each command is bound in the constructor to a handler that fires a named event carrying the
    /// clicked view model's data.
    /// </summary>
    public static RoutedUICommand TrackNumberClick = new RoutedUICommand("Move Track", "TrackNumberClick", typeof(SetListViewControl));
    public static RoutedUICommand TrackNameClick = new RoutedUICommand("Recall Workspace", "TrackNameClick", typeof(SetListViewControl));
    public static RoutedUICommand TrackPageClick = new RoutedUICommand("Select Track", "TrackPageClick", typeof(SetListViewControl));
    public static RoutedUICommand FireTrack = new RoutedUICommand("Fire Track", "FireTrack", typeof(SetListViewControl));
    public static RoutedUICommand SelectList = new RoutedUICommand("Select Set List", "SelectList", typeof(SetListViewControl));

    /// <summary>
    /// The handler writes the parameter into the TrackFilter menu property, not into TrackFilter
    /// itself.
    /// </summary>
    public static RoutedUICommand SetFilter = new RoutedUICommand("Filter", "SetFilter", typeof(SetListViewControl));

    /// <summary>
    /// Leaves build mode by setting BuildMode to false.
    /// </summary>
    public static RoutedUICommand ExitBuild = new RoutedUICommand("Exit Build", "ExitBuild", typeof(SetListViewControl));

    #endregion

    /// <summary>
    /// Template parts looked up in OnApplyTemplate; both stay null until a template defining
    /// "noteEditor" and "trackList" is applied.
    /// </summary>
    private TextBox NoteEditor;
    private ItemsControl trackList;
    /// <summary>
    /// The build target's info object, subscribed to for Updated only while it is assigned here.
    /// </summary>
    private SetListStateInfo buildingTargetListInfo;
    private SetListController controller;
    /// <summary>
    /// Static, so every instance shares these two id -1 handles. They are appended as the last
    /// entries of SetLists and TrackList, and ShowDropZone toggles their Active flag for all
    /// instances at once.
    /// </summary>
    private static SetListHandle dropSetList = new SetListHandle(-1);
    private static TrackHandle dropTrack = new TrackHandle(-1);
    private SetListHandle selectedSetList;
    private SetListStateInfo selectedSetListInfo;
    /// <summary>
    /// Region passed to BringIntoView: 1 unit wide and 100 high at the container's top-left, so
    /// scrolling keeps the top 100 units of the context track's row visible.
    /// </summary>
    private Rect autoScrollPadding = new Rect(0, 0, 1, 100);

    #region Constructors

    /// <summary>
    /// Points the default style key at this type so the theme's style for SetListViewControl
    /// supplies the template.
    /// </summary>
    static SetListViewControl()
    {
      // set default styling for the SetListViewControl
      DefaultStyleKeyProperty.OverrideMetadata(typeof(SetListViewControl), new FrameworkPropertyMetadata(typeof(SetListViewControl)));
    }

    /// <summary>
    /// Gives every instance its own collections before anything else runs, since UpdateSetList and
    /// UpdateMacros clear and sync them without null checks.
    /// </summary>
    public SetListViewControl()
    {
      // Initialise the binding lists
      TrackList = new ObservableCollection<TrackViewModel>();
      SetLists = new ObservableCollection<SetListViewModel>();
      BuildingTrackList = new ObservableCollection<TrackViewModel>();
      TrackMacros = new ObservableCollection<HandleViewModel>();
      SetListMacros = new ObservableCollection<HandleViewModel>();
      Workspace = new ObservableCollection<HandleViewModel>();

      // Catches SelectionChanged bubbling from any selector in the template; OnSelectItem acts
      // only on SelectionArea sources.
      AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(OnSelectItem));

      // Each binding routes a command to a handler that mostly only fires an event through
      // ContextExecutor.
      CommandBindings.Add(new CommandBinding(TrackNumberClick, TrackNumberClickExecuted));
      CommandBindings.Add(new CommandBinding(TrackNameClick, TrackNameClickExecuted));
      CommandBindings.Add(new CommandBinding(TrackPageClick, TrackPageClickExecuted));
      CommandBindings.Add(new CommandBinding(FireTrack, FireTrackExecuted));
      CommandBindings.Add(new CommandBinding(ApplicationCommands.New, AddExecuted));
      CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, DeleteTrackExecuted));
      CommandBindings.Add(new CommandBinding(TriggersViewControl.RenameCommand, EditNoteExecuted));
      CommandBindings.Add(new CommandBinding(SetFilter, SetFilterExecuted));
      CommandBindings.Add(new CommandBinding(SelectList, SelectListExecuted));
      CommandBindings.Add(new CommandBinding(ExitBuild, ExitBuildExecuted));
      // SelectTab is a static field declared further down; static initialisers run before any
      // instance constructor, so it is already created here.
      CommandBindings.Add(new CommandBinding(SelectTab, SelectTabExecuted));

      // Registers the events this control fires and its keypad action with the provider.
      RegisterInterfaces();
    }

    /// <summary>
    /// The controller may raise this off the UI thread; UpdateBuildTarget handles the marshalling.
    /// </summary>
    private void Controller_BuildTargetChangedEvent(object sender, EventArgs args)
    {
      this.UpdateBuildTarget(args);
    }

    /// <summary>
    /// Moves the highlight from the old build target to the controller's current one and refreshes
    /// BuildTargetInfo, whose setter rebuilds the lists. The argument must be an
    /// ActionParameterChangedEventArgs whose OldValue, when set, is a SetListHandle.
    /// </summary>
    public void UpdateBuildTarget(EventArgs args)
    {
      if (Dispatcher.CheckAccess())
      {
        var _event = args as ActionParameterChangedEventArgs;

        if (_event.OldValue != null)
        {
          (_event.OldValue as SetListHandle).Highlighted = false;
        }

        if (_event.NewValue != null)
        {
          // Reads the controller's BuildTargetList rather than NewValue; NewValue is only used to
          // decide whether a target exists.
          BuildTargetInfo = BuildTargetList.Info;
          BuildTargetList.Highlighted = true;
        }
        else
        {
          BuildTargetInfo = null;
        }
      }
      else
      {
        // Re-runs this method on the UI thread later, so the caller returns before any update
        // happens.
        Dispatcher.BeginInvoke(new EventDelegate(UpdateBuildTarget), args);
      }
    }
    #endregion
     

    public void Initialise()
    {
    }

    /// <summary>
    /// Register Triggerx action interfaces.
    /// </summary>
    private void RegisterInterfaces()
    {
      // Registration happens only while a static executor exists; the names registered here are
      // the ones the command handlers fire.
      if (ActionProvider.Executor != null)
      {
        this.Provider.TryRegisterEvent("SetListViewControl.TrackNumber.Click");
        this.Provider.TryRegisterEvent("SetListViewControl.TrackName.Click");
        this.Provider.TryRegisterEvent("SetListViewControl.Page.Click");
        this.Provider.TryRegisterEvent("SetListViewControl.TabChange.Click");
        this.Provider.TryRegisterEvent("SetListViewControl.ParkedTrack.Click");
        this.Provider.TryRegisterEvent("SetListViewControl.AddTrack");
        this.Provider.TryRegisterEvent("SetListViewControl.AddSetList");
        this.Provider.TryRegisterEvent("SetListViewControl.CreateSetListFromPages");
        this.Provider.TryRegisterEvent("SetListViewControl.DeleteTrack");
        this.Provider.TryRegisterEvent("SetListViewControl.EditNote");
        this.Provider.TryRegisterEvent("SetListViewControl.FinishEditNote");
        this.Provider.TryRegisterEvent("SetListViewControl.FireTrack");
        this.Provider.TryRegisterEvent("SetListViewControl.SelectSetList");
        this.Provider.TryRegisterEvent("SetListViewControl.SelectTracks");
        this.Provider.TryRegisterEvent("SetListViewControl.PreviewSelectTracks");

        // Exposes KeypadInput as a provider action taking an int, so an external keypad can edit
        // the note.
        this.Provider.TryRegisterAction("SetListViewControl.KeypadInput", new IntHandler(this.KeypadInput), "SetList Editor Keypad Input");
      }
    }

    /// <summary>
    /// Gets or sets provider/responder for other internal effects and actions supplied to the control, but external to it.
    /// </summary>
    protected ActionProvider Provider
    {
      // Disposes the provider currently held before storing the new one.
      set
      {
        if (actionProvider != null)
        {
          actionProvider.Dispose();
        }
        actionProvider = value;
      }
      get
      {
        return actionProvider;
      }
    }

    #region Template Handling

    /// <summary>
    /// Invoked when the <see cref="FrameworkElement.ApplyTemplate"/> method is 
    /// called.
    /// </summary>
    public override void OnApplyTemplate()
    {
      // Failures during template application are logged and not rethrown; a missing part leaves
      // its field null because of the "as" casts.
      try
      {
        base.OnApplyTemplate();

        NoteEditor = this.Template.FindName("noteEditor", this) as TextBox;
        trackList = this.Template.FindName("trackList", this) as ItemsControl;
      }
      catch (Exception ex)
      {
        ExceptionManager.LogException(ex, TraceEventType.Error);
      }
    }

    #endregion // TemplateHandling

    #region Properties

    #region Data Binding

    /// <summary>
    /// The track  to display in this control.
    /// </summary>
    public ObservableCollection<TrackViewModel> TrackList
    {
      get { return (ObservableCollection<TrackViewModel>)GetValue(TrackListProperty); }
      set { SetValue(TrackListProperty, value); }
    }

    /// <summary>
    /// The track  to display in this control.
    /// </summary>
    public ObservableCollection<TrackViewModel> BuildingTrackList
    {
      get { return (ObservableCollection<TrackViewModel>)GetValue(BuildingTrackListProperty); }
      set { SetValue(BuildingTrackListProperty, value); }
    }

    /// <summary>
    /// The list of sets to display in this control.
    /// </summary>
    public ObservableCollection<SetListViewModel> SetLists
    {
      get { return (ObservableCollection<SetListViewModel>)GetValue(SetListsProperty); }
      set { SetValue(SetListsProperty, value); }
    }

    /// <summary>
    /// Macros to display for the track.
    /// </summary>
    public ObservableCollection<HandleViewModel> TrackMacros
    {
      get { return (ObservableCollection<HandleViewModel>)GetValue(TrackMacrosProperty); }
      set { SetValue(TrackMacrosProperty, value); }
    }

    /// <summary>
    /// Macros to display for the set list.
    /// </summary>
    public ObservableCollection<HandleViewModel> SetListMacros
    {
      get { return (ObservableCollection<HandleViewModel>)GetValue(SetListMacrosProperty); }
      set { SetValue(SetListMacrosProperty, value); }
    }

    /// <summary>
    /// Workspace to display for the track.
    /// </summary>
    public ObservableCollection<HandleViewModel> Workspace
    {
      get { return (ObservableCollection<HandleViewModel>)GetValue(WorkspaceProperty); }
      set { SetValue(WorkspaceProperty, value); }
    }

    /// <summary>
    /// Rebuilds both macro lists. Example: a track with macro ids [1, 2, 3] while the selected set
    /// list holds [2] gives TrackMacros 1 and 3 and SetListMacros 2. With no selected set list, or
    /// one without SetListInfo, every track macro is kept and SetListMacros stays empty.
    /// </summary>
    void UpdateMacros(List<int> macroIds)
    {
      TrackMacros.Clear();
      foreach (var macroId in macroIds.Where(x => SelectedSetListInfo == null || SelectedSetListInfo.SetListInfo == null || !SelectedSetListInfo.SetListInfo.Macros.Contains(x)))
      {
        // Uses Controller without a null check, so callers with a non-empty id list need a
        // controller; the null-track path passes an empty list, so this loop does not run then.
        var handle = this.Controller.UserMacros.GetHandleFromId(macroId);

        // CreateHandleViewModel chooses the view-model type from the handle's node name; the
        // handle, icons and controller are then attached.
        var model = HandleGroupViewModel.CreateHandleViewModel(handle.VirtualXmlNodeName);
        model.Handle = handle;
        model.IconController = this.Controller.IconController;
        model.Controller = this.Controller.Handles;
        TrackMacros.Add(model);
      }

      SetListMacros.Clear();
      if (this.Controller != null && this.SelectedSetListInfo != null && this.SelectedSetListInfo.SetListInfo != null)
      {

        foreach (var macroId in this.SelectedSetListInfo.SetListInfo.Macros)
        {
          var handle = this.Controller.UserMacros.GetHandleFromId(macroId);

          var model = HandleGroupViewModel.CreateHandleViewModel(handle.VirtualXmlNodeName);
          model.Handle = handle;
          model.IconController = this.Controller.IconController;
          model.Controller = this.Controller.Handles;
          SetListMacros.Add(model);
        }
      }
    }

    /// <summary>
    /// Ids of zero or below mean no workspace, and an id the Vdu collection cannot resolve also
    /// leaves Workspace empty.
    /// </summary>
    void UpdateWorkspace(int WorkspaceId)
    {
      Workspace.Clear();

      // Workspace not assigned to track.
      if (WorkspaceId <= 0)
      {
        return;
      }
      var handle = this.Controller.Vdu.GetHandleFromId(WorkspaceId);
      if (handle == null)
      {
        return;
      }

      HandleViewModel model = new HandleViewModel()
      {
        Handle = handle,
        IconController = this.Controller.IconController,
        Controller = this.Controller.Handles
      };

      Workspace.Add(model);
    }

    #endregion // Data Binding

    /// <summary>
    /// Gets or sets the text of the note editor
    /// </summary>
    public string Note
    {
      get { return (string)GetValue(NoteProperty); }
      set { SetValue(NoteProperty, value); }
    }

    public bool EditMode
    {
      get { return (bool)GetValue(EditModeProperty); }
      set { SetValue(EditModeProperty, value); }
    }

    public bool BuildMode
    {
      get { return (bool)GetValue(BuildModeProperty); }
      set { SetValue(BuildModeProperty, value); }
    }

    /// <summary>
    /// Forwards to the instance overload; reading BuildMode here gives the same value as
    /// e.NewValue.
    /// </summary>
    private static void OnBuildModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      SetListViewControl target = (SetListViewControl)d;
      bool oldBuildMode = (bool)e.OldValue;
      bool newBuildMode = target.BuildMode;
      target.OnBuildModeChanged(oldBuildMode, newBuildMode);
    }

    /// <summary>
    /// Entering build mode does nothing here, because the target arrives later through the
    /// controller's build-target event. Leaving selects the target first, because setting
    /// BuildTargetList to null afterwards removes its highlight and the control's hold on it.
    /// </summary>
    protected virtual void OnBuildModeChanged(bool oldBuildMode, bool newBuildMode)
    {
      if (!newBuildMode)
      {
        if (BuildTargetList != null)
        {
          Controller.SelectSetList(BuildTargetList);
        }
        BuildTargetList = null;
      }
    }

    /// <summary>
    /// Stored on the controller, not here, so reading or writing it needs Controller to be set.
    /// </summary>
    public SetListHandle BuildTargetList
    {
      get
      {
        return Controller.BuildTargetList;
      }
      set
      {
        // Only a real change moves the highlight: the old target is cleared before the new one is
        // stored and lit.
        if (Controller.BuildTargetList != value)
        {
          if (Controller.BuildTargetList != null)
          {
            Controller.BuildTargetList.Highlighted = false;
          }
          Controller.BuildTargetList = value;

          if (Controller.BuildTargetList != null)
          {
            // Going through BuildTargetInfo swaps the Updated subscription and rebuilds the lists.
            BuildTargetInfo = Controller.BuildTargetList.Info;
            Controller.BuildTargetList.Highlighted = true;
          }
          else
          {
            BuildTargetInfo = null;
          }
        }
      }
    }

    /// <summary>
    /// The setter detaches from the previous info, attaches to the new one and rebuilds the lists
    /// at once; assigning the same object does nothing.
    /// </summary>
    public SetListStateInfo BuildTargetInfo
    {
      get
      {
        return buildingTargetListInfo;
      }
      set
      {
        if (buildingTargetListInfo != value)
        {
          if (buildingTargetListInfo != null)
          {
            buildingTargetListInfo.Updated -= buildingTargetListInfo_Updated;
          }
          buildingTargetListInfo = value;
          if (buildingTargetListInfo != null)
          {
            buildingTargetListInfo.Updated += buildingTargetListInfo_Updated;
          }
          this.UpdateSetList();
        }
      }
    }
    /// <summary>
    /// Updated may come from another thread, so the rebuild is queued on the dispatcher.
    /// </summary>
    private void buildingTargetListInfo_Updated(object sender, EventArgs e)
    {
      Dispatcher.BeginInvoke(new VoidHandler(UpdateSetList));
    }

    /// <summary>
    /// The setter unsubscribes from the previous controller's two events, subscribes to the new
    /// one's and rebuilds; assigning null empties the lists through UpdateSetList.
    /// </summary>
    public SetListController Controller
    {
      get
      {
        return controller;
      }

      protected set
      {
        if (controller != value)
        {
          if (controller != null)
          {
            controller.SetListsChanged -= controller_SetListsChanged;
            controller.BuildTargetChangedEvent -= this.Controller_BuildTargetChangedEvent;
          }

          controller = value;

          if (controller != null)
          {
            controller.SetListsChanged += controller_SetListsChanged;
            controller.BuildTargetChangedEvent += this.Controller_BuildTargetChangedEvent;
          }
          this.UpdateSetList();
        }
      }
    }

    /// <summary>
    /// Queues a rebuild on the dispatcher whenever the controller's set lists change.
    /// </summary>
    private void controller_SetListsChanged(object sender, EventArgs e)
    {
      Dispatcher.BeginInvoke(new VoidHandler(UpdateSetList));
    }

    /// <summary>
    /// Setting a handle forwards its Info to SelectedSetListInfo, which owns the subscription and
    /// the rebuild; null clears both.
    /// </summary>
    public SetListHandle SelectedSetList
    {
      get
      {
        return selectedSetList;
      }
      set
      {
        if (selectedSetList != value)
        {
          selectedSetList = value;

          if (selectedSetList != null)
          {
            SelectedSetListInfo = selectedSetList.Info;
          }
          else
          {
            SelectedSetListInfo = null;
          }
        }
      }
    }

    /// <summary>
    /// Same subscription swap as BuildTargetInfo, for the selected set list's info object.
    /// </summary>
    public SetListStateInfo SelectedSetListInfo
    {
      get
      {
        return selectedSetListInfo;
      }
      set
      {
        if (selectedSetListInfo != value)
        {
          if (selectedSetListInfo != null)
          {
            selectedSetListInfo.Updated -= selectedSetList_Updated;
          }
          selectedSetListInfo = value;
          if (selectedSetListInfo != null)
          {
            selectedSetListInfo.Updated += selectedSetList_Updated;
          }
          this.UpdateSetList();
        }
      }
    }

    /// <summary>
    /// Queued, like the other info handlers, because Updated may fire off the UI thread.
    /// </summary>
    private void selectedSetList_Updated(object sender, EventArgs e)
    {
      Dispatcher.BeginInvoke(new VoidHandler(UpdateSetList));
    }

    /// <summary>
    /// Gets/Sets the Track Filter
    /// </summary>
    public SetListFilters TrackFilter
    {
      // Flag set tested bit by bit in ShouldShowTrack.
      get { return (SetListFilters)GetValue(TrackFilterProperty); }
      set { SetValue(TrackFilterProperty, value); }
    }
    /// <summary>
    /// Starts at AllTracks; every change rebuilds the track list.
    /// </summary>
    public static readonly DependencyProperty TrackFilterProperty =
        DependencyProperty.Register("TrackFilter", typeof(SetListFilters), typeof(SetListViewControl), new FrameworkPropertyMetadata(SetListFilters.AllTracks, OnTrackFilterChanged));

    private static void OnTrackFilterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      SetListViewControl target = (SetListViewControl)d;
      SetListFilters oldTrackFilter = (SetListFilters)e.OldValue;
      SetListFilters newTrackFilter = target.TrackFilter;
      target.OnTrackFilterChanged(oldTrackFilter, newTrackFilter);
    }

    /// <summary>
    /// Re-filtering is done by rebuilding the whole track list.
    /// </summary>
    protected virtual void OnTrackFilterChanged(SetListFilters oldTrackFilter, SetListFilters newTrackFilter)
    {
      this.UpdateSetList();
    }


    // request for halos
    private bool displayHalo = false;
    /// <summary>
    /// Enables/Disables Halos on tracks
    /// </summary>
    public bool DisplayHalo
    {
      // Not a dependency property; changes are applied only through the rebuild below.
      get { return displayHalo; }
      // The rebuild that applies the new halo setting is queued, not run at once.
      set
      {
        if (displayHalo != value)
        {
          displayHalo = value;
          Dispatcher.BeginInvoke(new VoidHandler(UpdateSetList));
        }
      }
    }

    /// <summary>
    /// Update set list info for UI.
    /// </summary>
    private void UpdateSetList()
    {
      // Syncs SetLists with every controller set list plus the drop-zone entry, then TrackList
      // with the selected list's filtered tracks plus the drop track, then BuildingTrackList with
      // the build target's tracks. Each callback sets the model's handle, and where shown, its
      // number and halo.
      if (Controller != null)
      {
        SetLists.SyncModels(Controller.GetAllSetLists().Concat(Weltezo.General.Utilities.IEnumerableExtensions.ToEnumerable(dropSetList)), (handle, model) =>
          {
            model.Handle = handle;
            model.ShowHalo = DisplayHalo ? HandleHaloView.Custom : HandleHaloView.None;
          }
          );

        // With no selected set list the handle is null, and GetSetListTracks decides what that
        // yields.
        SetListHandle curSetListHandle = SelectedSetListInfo == null ? null : Controller.GetSetListHandle(SelectedSetListInfo.SetListInfo.Id);
        List<TrackHandle> setTracks = Controller.GetSetListTracks(curSetListHandle);
        int trackNumber = 1;
        // The counter advances once per callback, so numbers follow the order SyncModels visits
        // items. For tracks A (parked), B, C under the ActiveTracks filter, visited in sequence, B
        // is "1", C is "2" and the drop entry "3".
        TrackList.SyncModels(setTracks.Where(t => this.ShouldShowTrack(t)).Concat(Weltezo.General.Utilities.IEnumerableExtensions.ToEnumerable(dropTrack)), (handle, model) =>
          {
            model.TrackNumber = (trackNumber++).ToString();
            model.Handle = handle;
            model.ShowHalo = DisplayHalo? HandleHaloView.Custom : HandleHaloView.None;
          }
          );
        // The drop track is always appended, so a count of 1 or less means no real track is shown,
        // and the note is blanked.
        if (TrackList.Count <= 1)
        {
          Note = string.Empty;
        }

        // Restarts numbering so the build-target list also counts from 1.
        trackNumber = 1;
        setTracks = Controller.GetSetListTracks(BuildTargetList);
        BuildingTrackList.SyncModels((setTracks), (handle, model) =>
          {
            model.TrackNumber = (trackNumber++).ToString();
            model.Handle = handle;
          }
         );
        // Refreshes the macro and workspace lists for the current context track after the rebuild.
        UpdateMacroWorkspaceWindow(ContextTrack);
      }
      else
      {
        // Without a controller the models are disposed and all lists emptied, including the macro
        // lists through the null track below.
        SetLists.DisposeAndClear();
        TrackList.DisposeAndClear();
        BuildingTrackList.DisposeAndClear();

        UpdateMacroWorkspaceWindow(null);
      }
    }

    /// <summary>
    /// Parked tracks need the ParkedTracks bit and unparked tracks need the ActiveTracks bit;
    /// tracks whose Info is null are never shown. With TrackFilter set to ParkedTracks alone, every
    /// unparked track is hidden.
    /// </summary>
    private bool ShouldShowTrack(TrackHandle track)
    {
      var info = track.Info;
      return info != null && ((info.TrackInfo.Parked && (TrackFilter & SetListFilters.ParkedTracks) == SetListFilters.ParkedTracks)
                     || (!info.TrackInfo.Parked && (TrackFilter & SetListFilters.ActiveTracks) == SetListFilters.ActiveTracks));
    }

    /// <summary>
    /// The setter moves the Updated subscription to the new track; a track without Info is stored
    /// as null, so no subscription is made for it.
    /// </summary>
    public TrackHandle ContextTrack
    {
      get { return (TrackHandle)GetValue(ContextTrackProperty); }
      set
      {
        // The previous value is read before it is replaced so its Updated handler can be removed.
        var curTrack = (TrackHandle)GetValue(ContextTrackProperty);
        if (curTrack != null)
          curTrack.Info.Updated -= TrackContextInfo_Updated;

        var delForDisable = false;
        if (value == null || value.Info == null)
        {
          delForDisable = true;
        }
        SetValue(ContextTrackProperty, delForDisable ? null : value);

        if (!delForDisable)
          value.Info.Updated += TrackContextInfo_Updated;
      }
    }

    /// <summary>
    /// Runs the refresh directly on the UI thread, or queues it when raised elsewhere.
    /// </summary>
    private void TrackContextInfo_Updated(object sender, EventArgs e)
    {
      if (Dispatcher.CheckAccess())
      {
        UpdateCurrentContextTrackInfo();
      }
      else
      {
        Dispatcher.BeginInvoke(new VoidHandler(UpdateCurrentContextTrackInfo));
      }
    }

    /// <summary>
    /// Only the macro and workspace lists are refreshed on a context-track update; the note is not
    /// reloaded here.
    /// </summary>
    private void UpdateCurrentContextTrackInfo()
    {
      UpdateMacroWorkspaceWindow(ContextTrack);
    }

    /// <summary>
    /// The change callback saves the pending note, loads the new notes and scrolls to the track.
    /// </summary>
    public static readonly DependencyProperty ContextTrackProperty =
        DependencyProperty.Register("ContextTrack", typeof(TrackHandle), typeof(SetListViewControl), new FrameworkPropertyMetadata((TrackHandle)null, OnContextTrackChanged));

    private static void OnContextTrackChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      SetListViewControl target = (SetListViewControl)d;
      TrackHandle oldContextTrack = (TrackHandle)e.OldValue;
      TrackHandle newContextTrack = target.ContextTrack;
      target.OnContextTrackChanged(oldContextTrack, newContextTrack);
    }

    /// <summary>
    /// In edit mode the editor text is first sent to the old track, because UpdateNotesList then
    /// overwrites Note with the new track's notes.
    /// </summary>
    protected virtual void OnContextTrackChanged(TrackHandle oldContextTrack, TrackHandle newContextTrack)
    {
      if (EditMode)
      {
        this.WriteNoteEditorToTracks(oldContextTrack.ToEnumerable());
      }
      UpdateNotesList(newContextTrack);
      UpdateMacroWorkspaceWindow(newContextTrack);

      // find track viewmodel for new context track
      var track = TrackList.Where(item => (item.Handle == newContextTrack)).FirstOrDefault();
      if (track != null && trackList != null)
      {
        // find container for item
        var container = trackList.ItemContainerGenerator.ContainerFromItem(track) as FrameworkElement;
        if (container != null)
        {
          container.BringIntoView(autoScrollPadding);
        }
      }
    }

    /// <summary>
    /// With a null track an empty id list is passed, which clears TrackMacros but still rebuilds
    /// SetListMacros from the selected set list; the workspace is cleared.
    /// </summary>
    private void UpdateMacroWorkspaceWindow(TrackHandle trackHandle)
    {
      if (trackHandle != null)
      {
        UpdateMacros(trackHandle.Info.TrackInfo.MacroIds);
        UpdateWorkspace(trackHandle.Info.TrackInfo.WorkspaceId);
      }
      else
      {
        UpdateMacros(new List<int>());
        Workspace.Clear();
      }
    }

    /// <summary>
    /// Notes are joined with line breaks; ["Intro", "Cue 2"] becomes "Intro\nCue 2". Note is
    /// written only when it differs, a track without Info leaves it as it is, and a null track
    /// blanks it.
    /// </summary>
    private void UpdateNotesList(TrackHandle track)
    {
      if (track != null)
      {
        var info = track.Info;
        if (info != null)
        {
          string notes = string.Empty;
          if (info.TrackInfo.Notes != null)
          {
            notes = String.Join("\n", info.TrackInfo.Notes);
          }
          if (Note != notes)
          {
            Note = notes;
          }
        }
      }
      else
      {
        Note = string.Empty;
      }
    }

    #endregion

    /// <summary>
    /// Static callback forwarding to the instance handler.
    /// </summary>
    private static void OnEditModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
      (sender as SetListViewControl).OnEditModeChanged(args);
    }

    /// <summary>
    /// Entering edit mode queues focus at Input priority, which runs after pending Render and
    /// Loaded work. Leaving edit mode writes the note to every selected track, using a snapshot
    /// taken with ToList.
    /// </summary>
    private void OnEditModeChanged(DependencyPropertyChangedEventArgs args)
    {
      if (args.NewValue != args.OldValue)
      {
        if ((bool)args.NewValue)
        {
          Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => System.Windows.Input.Keyboard.Focus(NoteEditor)));
        }
        else
        {
          IEnumerable<TrackHandle> selTracks = Controller.SelectedTracks.ToList();
          this.WriteNoteEditorToTracks(selTracks);
        }
      }
    }

    #region Keypad Input

    /// <summary>
    /// Called via the favourite parameter editor and adds or removes a character from the text box cursor position
    /// </summary>
    /// <param name="index">Keypad id</param>
    [MenuAction("KeypadInput", "SetList Editor Keypad Input", false, MenuAPIVisibility.External)]
    public void KeypadInput(int index)
    {
      if (Dispatcher.CheckAccess())
      {
        // Keypad input is ignored unless the note is being edited.
        if (EditMode)
        {
          // Non-negative ids insert their decimal text at the caret, -1 deletes the character
          // before it, -2 inserts "." and other values change nothing. Example: Note "12" with
          // caret 2 and index 5 gives "125" with caret 3, while -1 with caret 0 does nothing.
          int curPos = NoteEditor.CaretIndex;

          if (index >= 0)
            Note = Note.Insert(curPos++, index.ToString());
          else if (index == -1 && curPos > 0)
            Note = Note.Remove(curPos = curPos - 1, 1);
          else if (index == -2)
            Note = Note.Insert(curPos++, ".");

          // Restores the caret, because replacing Note resets the editor's text and caret.
          NoteEditor.CaretIndex = curPos;
        }
      }
      else
      {
        // Called from outside the UI thread, the same index is re-dispatched here.
        Dispatcher.BeginInvoke(new IntHandler(KeypadInput), new object[] { index });
      }
    }

    #endregion

    /// <summary>
    /// The control never changes track notes itself; it fires an event with the tracks and the
    /// current Note text.
    /// </summary>
    private void WriteNoteEditorToTracks(IEnumerable<TrackHandle> tracks)
    {
      this.ContextExecutor.FireEvent("SetListViewControl.UpdateTrackNotes",
        new ActionParameter("tracks", tracks),
        new ActionParameter("note", this.Note));
    }

    /// <summary>
    /// Applies the menu properties on the UI thread. The controller is set first because later
    /// change handlers, such as the context-track one, read Controller.
    /// </summary>
    protected override void OnPropertiesChanged()
    {
      try
      {
        if (this.Properties != null)
        {
          if (Dispatcher.CheckAccess())
          {
            base.OnPropertiesChanged();
            if (this.Properties.ContainsKey("SetList"))
              this.Controller = this.Properties["SetList"].Value as SetListController;


            ActionParameter param;
            // EditMode is applied before ContextTrack, so a context change in the same update
            // already sees the new edit state.
            if (this.Properties.TryGetValue("EditMode", out param))
              EditMode = (bool)param.Value;

            if (this.Properties.TryGetValue("ContextSetList", out param))
              SelectedSetList = param.Value as SetListHandle;

            if (this.Properties.TryGetValue("ContextTrack", out param))
              ContextTrack = param.Value as TrackHandle;

            // Values that are not SetListFilters are ignored and the filter keeps its value.
            if (this.Properties.TryGetValue("TrackFilter", out param))
            {
              object val = param.Value;
              if (val is SetListFilters)
              {
                var filters = (SetListFilters)val;
                TrackFilter = filters;
              }
            }

            if (this.Properties.TryGetValue("ShowDropZone", out param))
            {
              // Writes the static drop-zone handles, so every instance's drop entries change
              // together.
              dropTrack.Active = (bool)param.Value;
              dropSetList.Active = (bool)param.Value;
            }

            if (this.Properties.ContainsKey("DisplayHalo"))
              DisplayHalo = (bool)this.Properties["DisplayHalo"].Value;
          }
          else
          {
            // From other threads the whole method is queued and re-run on the UI thread.
            Dispatcher.BeginInvoke(new VoidHandler(this.OnPropertiesChanged));
          }
        }
      }
      catch (System.Exception _exception)
      {
        // Errors in any property are logged, not rethrown; properties after the failing one are
        // not applied.
        ExceptionManager.LogException(_exception, System.Diagnostics.TraceEventType.Error);
      }
    }

    /// <summary>
    /// Collects the Handle of each HandleViewModel in the list, skipping items of any other type.
    /// </summary>
    private List<Handle> getSelectedHandle(IList selectedHandleModels)
    {
      var selectedHandels = new List<Handle>();

      foreach (var model in selectedHandleModels)
      {
        var track = model as HandleViewModel;
        if (track != null)
        {
          selectedHandels.Add(track.Handle);
        }
      }

      return selectedHandels;
    }

    #region RoutedEvent Handlers
    /// <summary>
    /// Handle selecting of tracks.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void OnSelectItem(object sender, SelectionChangedEventArgs e)
    {
      // Only selections from a SelectionArea are handled; other selectors' changes are ignored.
      var listbox = e.OriginalSource as SelectionArea;
      if (listbox != null)
      {
        // Every selected item must be a HandleViewModel, or Cast throws when the list is built.
        IEnumerable<Handle> handleList = listbox.SelectedItems.Cast<HandleViewModel>().Select<HandleViewModel, Handle>(h => h.Handle).ToList();
        // A held left button marks an ongoing drag, so the selection is sent as a preview instead
        // of a final choice.
        bool isPreview = Mouse.LeftButton == MouseButtonState.Pressed;
        RangeSelected(handleList, isPreview);
        if (!isPreview)
        {
          // A final selection is cleared so the next gesture starts from an empty area.
          listbox.SelectedItems.Clear();
        }
      }

      return;
    }
    /// <summary>
    /// Handle Track selection event.
    /// </summary>
    /// <param name="handleList">List of selected handles</param>
    private void RangeSelected(IEnumerable<Handle> handleList, bool preview)
    {
      // Previews are fired asynchronously; final selections are fired synchronously.
      if (preview)
      {
        this.ContextExecutor.BeginFireEvent("SetListViewControl.PreviewSelectTracks",
          new ActionParameter("handles", handleList)
          );
      }
      else
      {
        this.ContextExecutor.FireEvent("SetListViewControl.SelectTracks",
        new ActionParameter("handles", handleList)
        );

        // In build mode a non-empty final selection is also copied into the build-target list,
        // inserted after and with legends copied.
        if ((BuildMode) && (handleList.Count() > 0))
        {
          this.ContextExecutor.FireEvent("SetListViewControl.BuildCopyMoveTracks",
            new ActionParameter("handleOperation", HandleController.HandleOperations.copy),
            new ActionParameter("setListHandle", BuildTargetList),
            new ActionParameter("insertAfter", true),
            new ActionParameter("copyLegend", true)
            );
        }
      }
    }

    /// <summary>
    /// Track panel, pad column click behaviour.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TrackNumberClickExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // The command parameter must be a TrackViewModel; its number is sent as the legend.
      TrackViewModel viewModel = (TrackViewModel)e.Parameter;

      this.ContextExecutor.FireEvent(string.Format("SetListViewControl.TrackNumber.Click"),
        new ActionParameter("trackId", viewModel.TrackId),
        new ActionParameter("legend", viewModel.TrackNumber.ToString())
        );
    }

    /// <summary>
    /// Track panel, track column click behaviour.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TrackNameClickExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // Sends the handle both alone and as a one-element list, together with the track id and its
      // name as legend.
      TrackViewModel viewModel = (TrackViewModel)e.Parameter;

      this.ContextExecutor.FireEvent(string.Format("SetListViewControl.TrackName.Click"),
        new ActionParameter("handles", viewModel.Handle.ToEnumerable()),
        new ActionParameter("handle", viewModel.Handle),
        new ActionParameter("trackId", viewModel.TrackId),
        new ActionParameter("legend", viewModel.TrackName.ToString())
        );
    }

    /// <summary>
    /// Track panel, page column click behaviour.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TrackPageClickExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // Same payload as the name click, fired under the page-click event name.
      TrackViewModel viewModel = (TrackViewModel)e.Parameter;

      this.ContextExecutor.FireEvent(string.Format("SetListViewControl.Page.Click"),
        new ActionParameter("handles", viewModel.Handle.ToEnumerable()),
        new ActionParameter("handle", viewModel.Handle),
        new ActionParameter("trackId", viewModel.TrackId),
        new ActionParameter("legend", viewModel.TrackName.ToString())
        );
    }

    /// <summary>
    /// Track panel, fire track behaviour.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void FireTrackExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // Fires the track by id and handle; what firing does is left to the event's handlers.
      TrackViewModel viewModel = (TrackViewModel)e.Parameter;

      this.ContextExecutor.FireEvent("SetListViewControl.FireTrack",
        new ActionParameter("trackId", viewModel.TrackId),
        new ActionParameter("handle", viewModel.Handle)
        );
    }

    /// <summary>
    /// Set list panel set button click behaviour.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SelectListExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // The parameter's handle must be a SetListHandle, since its TitanId is read without a check.
      var model = (HandleViewModel)e.Parameter;
      var setListHandle = model.Handle as SetListHandle;
      this.ContextExecutor.FireEvent("SetListViewControl.SelectSetList",
        new ActionParameter("setListId", setListHandle.TitanId),
        new ActionParameter("handle", model.Handle),
        new ActionParameter("handles", model.Handle.ToEnumerable())
        );
    }
    #endregion

    /// <summary>
    /// Delete Track.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void DeleteTrackExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // A context track must exist, but every track currently selected in the controller is sent
      // for deletion.
      if (this.ContextTrack != null)
      {
        this.ContextExecutor.BeginFireEvent("SetListViewControl.DeleteTrack",
          new ActionParameter("handles", Controller.SelectedTracks.ToList())
        );
      }
    }

    /// <summary>
    /// Both popup flags are reset by AddExecuted before acting on the chosen entry.
    /// </summary>
    public static readonly DependencyProperty AddSetListPopUpOpenProperty =
    DependencyProperty.Register("AddSetListPopUpOpen", typeof(bool), typeof(SetListViewControl), new PropertyMetadata(false));

    public bool AddSetListPopUpOpen
    {
      get { return (bool)GetValue(AddSetListPopUpOpenProperty); }
      set { SetValue(AddSetListPopUpOpenProperty, value); }
    }

    public static readonly DependencyProperty AddMacroPopUpOpenProperty =
    DependencyProperty.Register("AddMacroPopUpOpen", typeof(bool), typeof(SetListViewControl), new PropertyMetadata(false));

    public bool AddMacroPopUpOpen
    {
      get { return (bool)GetValue(AddMacroPopUpOpenProperty); }
      set { SetValue(AddMacroPopUpOpenProperty, value); }
    }

    /// <summary>
    /// Closes both add popups, then maps the command parameter to an event. An unknown parameter
    /// throws InvalidOperationException.
    /// </summary>
    private void AddExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      this.AddSetListPopUpOpen = false;
      this.AddMacroPopUpOpen = false;


      var parm = (string)e.Parameter;
      switch (parm)
      {
        case "AddTrack":
          this.ContextExecutor.BeginFireEvent("SetListViewControl.AddTrack");
          break;
        case "AddSetList":
          this.ContextExecutor.BeginFireEvent("SetListViewControl.AddSetList");
          break;
        case "CreateSetListFromPages":
          this.ContextExecutor.BeginFireEvent("SetListViewControl.CreateSetListFromPages");
          break;
        case "AddMacro.Track":
          this.ContextExecutor.BeginFireEvent("SetListViewControl.AddMacro");
          break;
        case "AddMacro.Global":
          this.ContextExecutor.BeginFireEvent("SetListViewControl.AddSetListMacro");
          break;
        case "AddWorkspace":
          this.ContextExecutor.BeginFireEvent("SetListViewControl.AddWorkspace");
          break;
        case "BuildSetList":
          // Toggles build mode. Only entering it fires CreateSetList with an empty name; leaving
          // it runs OnBuildModeChanged.
          BuildMode = !BuildMode;
          if (BuildMode)
            this.ContextExecutor.BeginFireEvent("SetListViewControl.CreateSetList",
              new ActionParameter("SetListName", string.Empty));
          break;
        default:
          throw new InvalidOperationException("Unknown add parameter type");

      }
    }

    #region RoutedCommands Handlers
    /// <summary>
    /// Edit note panel UI buttons.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void EditNoteExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // Acts when a context track exists or editing is already under way.
      if ((this.ContextTrack != null) || (EditMode))
      {
        // Editing is toggled only through events; EditMode itself comes back through the
        // "EditMode" menu property.
        if (EditMode)
        {
          this.ContextExecutor.BeginFireEvent("SetListViewControl.FinishEditNote");
        }
        else
        {
          // Editing can only start while the Notes tab is showing.
          if (SetListViewMode == SetListPropertyTab.Notes)
          {
            this.ContextExecutor.BeginFireEvent("SetListViewControl.EditNote");
          }
        }
      }
    }
    #endregion

    /// <summary>
    /// If a TrackFilter menu property exists, the value is written there as a user change;
    /// TrackFilter follows when OnPropertiesChanged applies it. Otherwise nothing happens.
    /// </summary>
    private void SetFilterExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      ActionParameter param;
      if (this.Properties.TryGetValue("TrackFilter", out param))
      {
        param.SetValue(e.Parameter, Menus.Property.MenuPropertyAuthorCredentials.User, false);
      }
    }

    #region RoutedCommand handlers
    /// <summary>
    /// Setting BuildMode to false runs the same exit path as toggling off build mode.
    /// </summary>
    private void ExitBuildExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      this.BuildMode = false;
    }

    #endregion

    #region SelectTab

    /// <summary>
    /// Track property tab in use.
    /// </summary>
    public SetListPropertyTab SetListViewMode
    {
      // Which property tab is showing; EditNoteExecuted checks it before starting to edit.
      get { return (SetListPropertyTab)GetValue(SetListViewModeProperty); }
      set { SetValue(SetListViewModeProperty, value); }
    }

    /// <summary>
    /// Dependency property backing for SetListViewModeProperty.
    /// </summary>
    public static readonly DependencyProperty SetListViewModeProperty =
    DependencyProperty.Register("SetListViewMode", typeof(SetListPropertyTab), typeof(SetListViewControl), new PropertyMetadata(SetListPropertyTab.Notes));
    /// <summary>
    /// Bound in the constructor to SelectTabExecuted.
    /// </summary>
    public static RoutedUICommand SelectTab = new RoutedUICommand("Select Tab", "SelectTab", typeof(SetListViewControl));

    private void SelectTabExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // Ends note editing before the tab changes, so no edit stays open on a hidden tab.
      if (this.EditMode)
      {
        ContextExecutor.BeginFireEvent("SetListViewControl.FinishEditNote");
      }

      // The parameter must be a SetListPropertyTab.
      this.SetListViewMode = (SetListPropertyTab)e.Parameter;
    }
    #endregion
    #region Dispose

    /// <summary>
    /// Clearing the build target info, controller and selected set list info detaches their event
    /// handlers before the base class disposes; clearing the controller also disposes the list
    /// models.
    /// </summary>
    public override void Dispose()
    {
      BuildTargetInfo = null;
      Controller = null;
      SelectedSetListInfo = null;

      base.Dispose();
    }

    #endregion // Dispose
  }

}
