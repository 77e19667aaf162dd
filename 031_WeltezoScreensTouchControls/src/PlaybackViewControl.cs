/*
 * Shows the cues of the selected playback as rows of a WPF DataGrid and turns touches and clicks
 * on that grid into named events fired through ContextExecutor. Setting SelectedPlayback, usually
 * from the Properties bag in OnPropertiesChanged, registers this control as an info client and
 * subscribes to cue collection updates. It then rebuilds CueViewModelList in place, reusing rows
 * by position and disposing surplus ones. Cell selection reports the chosen cue property when a
 * gesture starts and sends previews while it runs; the left button release finishes the selection
 * and clears the grid. Live playback changes and viewport resizes queue a scroll that keeps the
 * next cue a set number of rows from the viewport edge, and ViewMode switches between the grid and
 * an options panel whose menu filter is kept in sync.
 */
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Weltezo.Screens.Touch.Controls
{
  /// <summary>
  /// The name given to the attribute is the same string as providerName, which prefixes the events
  /// this control fires.
  /// </summary>
  [LayoutControl("PlaybackViewControl")]
  public class PlaybackViewControl : OptionsViewControl
  {
    #region Constants

    /// <summary>
    /// Registered in RegisterInterfaces and fired by RaiseForceSingularOptionsMenuEvent together
    /// with the selected playback and a clearing flag.
    /// </summary>
    private const string ForceSingularOptionsEventId = "PlaybackViewControl.ForceSingularOptions";

    private const string menuStackId = "Windows.HandleOptions";

    /// <summary>
    /// Returned by ProviderName, which is prepended to most event names fired here, such as
    /// ".CueSelected" and ".SelectAll".
    /// </summary>
    private const string providerName = "PlaybackViewControl";

    #endregion

    #region Fields

    /// <summary>
    /// When true, the start of a cell selection reports CueProperties.Other instead of the property
    /// of the touched column.
    /// </summary>
    private bool rowSelectionMode;

    private bool showPalettes;

    /// <summary>
    /// Only the live playback update path checks this; a viewport resize can still queue the
    /// auto-scroll while it is set.
    /// </summary>
    private bool scrollLocked;

    /// <summary>
    /// Row distance kept between the next cue and the viewport edge during auto-scroll. It starts
    /// at 5 alongside AutoScrollOffset.Five, and the AutoScrollOffsetProp setter overwrites it.
    /// </summary>
    private int autoScrollPosition = 5;

    private AutoScrollOffset autoScrollOffsetProp = AutoScrollOffset.Five;

    /// <summary>
    /// Kept in a field so every scroll request passes the same delegate instance to
    /// workQueue.UniqueInvoke and Dispatcher.Invoke.
    /// </summary>
    private readonly VoidHandler ScrollLiveCueIntoViewCallback;

    /// <summary>
    /// The metadata default is null, but the constructor assigns an empty collection, so the loops
    /// over the list need no null check.
    /// </summary>
    public static readonly DependencyProperty CueViewModelListProperty = DependencyProperty.Register("CueViewModelList", typeof(ObservableCollection<CueViewModel>), typeof(PlaybackViewControl), new UIPropertyMetadata(null));

    /// <summary>
    /// Copied to every row when it changes and given to each new row during synchronisation.
    /// </summary>
    private bool timeCodeDisplayMode;

    /// Reference to the grid that is being used
    private DataGrid cueViewGrid;

    /// Reference to the currently edited checkbox
    private CheckBox currentEditedCheckBox;

    #endregion Fields

    /// <summary>
    /// Overriding the default style key makes WPF look up a template keyed by this type, and
    /// OnApplyTemplate expects that template to contain a DataGrid named "PlaybackView".
    /// </summary>
    static PlaybackViewControl()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(PlaybackViewControl),
                                               new FrameworkPropertyMetadata(typeof(PlaybackViewControl)));
    }

    public PlaybackViewControl()
    {
      // Assigned first because the ShowPalettes, TimeCodeDisplayMode and OnClearInfo paths
      // enumerate the list without a null check.
      CueViewModelList = new ObservableCollection<CueViewModel>();
      ScrollLiveCueIntoViewCallback = ScrollLiveCueIntoView;
      // Handling the routed ScrollChanged event on the control itself catches scrolling from any
      // ScrollViewer in the template, including the grid's.
      AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(Grid_ScrollChanged));

      // The top-left corner of the grid selects every cue; SelectViewMode and AddCue are the two
      // commands declared further down.
      CommandBindings.Add(new CommandBinding(QuickerDataGrid.TopLeftCorner, TopLeftCornerCommand_Executed));
      CommandBindings.Add(new CommandBinding(SelectViewMode, SelectViewModeExecuted));
      CommandBindings.Add(new CommandBinding(AddCue, AddCueExecuted));
    }

    protected override void RegisterInterfaces()
    {
      base.RegisterInterfaces();
      Provider.TryRegisterEvent(ProviderName + ".OpenCueView.Click");

      Provider.TryRegisterEvent(ForceSingularOptionsEventId);
    }

    /// <summary>
    /// Group filter ids accepted by IsCurrentOptionFilterValid. When the options menu's current
    /// filter is not one of these, entering Cues mode resets it to "playback".
    /// </summary>
    private readonly HashSet<string> ValidOptionFilters = new HashSet<string>
                                                          {
                                                            "handle",
                                                            "playback",
                                                            "fader",
                                                            "effects",
                                                            "release",
                                                            "times"
                                                          };

    #region Properties

    /// <summary>
    /// Entering row mode sends Other, clearing any property selection.
    /// </summary>
    public bool RowSelectionMode
    {
      get => rowSelectionMode;
      set
      {
        if (rowSelectionMode != value)
        {
          rowSelectionMode = value;
          if (rowSelectionMode)
          {
            // Only the change into row mode is reported. Leaving row mode sends nothing.
            RaiseCuePropertySelectedEvent(CueProperties.Other);
          }
        }
      }
    }

    /// <summary>
    /// Pushed to every existing row. Rows created later copy the current value during
    /// synchronisation.
    /// </summary>
    public bool ShowPalettes
    {
      get => showPalettes;
      set
      {
        if (showPalettes != value)
        {
          showPalettes = value;
          foreach (var cueViewModel in CueViewModelList)
          {
            cueViewModel.ShowPalettes = showPalettes;
          }
        }
      }
    }

    public bool ScrollLocked
    {
      get => scrollLocked;
      set
      {
        if (scrollLocked != value)
        {
          // Only the field is stored. The lock is read by
          // DoSteppedPlaybackInfo_LivePlaybackInfoUpdated.
          scrollLocked = value;
        }
      }
    }

    public int AutoScrollPosition
    {
      get => autoScrollPosition;
      set => autoScrollPosition = value;
    }

    /// <summary>
    /// Setting this also overwrites AutoScrollPosition with the enum's underlying integer, so that
    /// integer is the row distance the auto-scroll uses.
    /// </summary>
    public AutoScrollOffset AutoScrollOffsetProp
    {
      get => autoScrollOffsetProp;
      set
      {
        autoScrollOffsetProp = value;
        AutoScrollPosition = (int) autoScrollOffsetProp;
      }
    }

    #endregion Properties

    #region Protected Methods

    /// <summary>
    /// Queues a scroll only when the live NextCue id differs from the last one seen, so repeated
    /// updates for the same next cue queue nothing.
    /// </summary>
    protected override void DoSteppedPlaybackInfo_LivePlaybackInfoUpdated()
    {
      if (SteppedPlaybackStateInfo != null && Grid != null && !ScrollLocked)
      {
        var nextCue = SteppedPlaybackStateInfo.LivePlaybackInfo.NextCue;
        if (nextCue != lastNextCueId)
        {
          lastNextCueId = nextCue;

          workQueue.UniqueInvoke(100, ScrollLiveCueIntoViewCallback);
        }
      }
    }

    /// <summary>
    /// Starts at -1 so the first next cue reported counts as a change.
    /// </summary>
    private int lastNextCueId = -1;

    /// <summary>
    /// Runs on the UI thread, re-entering itself through the dispatcher if needed. It does nothing
    /// while ContextCueHandle is set, so a cue the user picked is not scrolled away by playback
    /// progress.
    /// </summary>
    private void ScrollLiveCueIntoView()
    {
      if (Dispatcher.CheckAccess())
      {
        if (SteppedPlaybackStateInfo != null &&
            SteppedPlaybackStateInfo.LivePlaybackInfo != null &&
            Grid != null && ContextCueHandle == null)
        {
          var nextCueId = SteppedPlaybackStateInfo.LivePlaybackInfo.NextCue;
          var nextCue = CueViewModelList.FirstOrDefault(p => p.CueHandle.CueId == nextCueId);
          if (nextCue != null)
          {
            var newIndex = CueViewModelList.IndexOf(nextCue);

            // The margin logic needs scrollOffset and scrollWindow from Grid_ScrollChanged and
            // applies only when the viewport is taller than AutoScrollPosition + 1. Example with
            // AutoScrollPosition 5 and a 20-row viewport: at offset 30, cue 32 gives 30 > 27, so
            // the target is 32 - 3 = 29 and the cue sits three rows below the top. At offset 0,
            // the target is 32 + 15 = 47, clamped to Count - 1, so the cue sits about five rows
            // above the bottom.
            if (scrollWindow > AutoScrollPosition + 1)
            {
              if (scrollOffset > newIndex - AutoScrollPosition)
              {
                var offset = AutoScrollPosition - 2;
                newIndex = Math.Max(newIndex - offset, 0);
              }
              else
              {
                var offset = (int) (scrollWindow - AutoScrollPosition);
                newIndex = Math.Min(newIndex + offset, CueViewModelList.Count - 1);
              }
            }

            // ScrollIntoView brings a row outside the viewport to the nearer edge. Scrolling to a
            // neighbouring row rather than the cue itself leaves the margin.
            Grid.ScrollIntoView(CueViewModelList[newIndex]);
          }
        }
      }
      else
      {
        // Dispatcher.Invoke blocks the calling thread until the scroll has run on the UI thread.
        Dispatcher.Invoke(ScrollLiveCueIntoViewCallback);
      }
    }

    /// <summary>
    /// Holds a cue only when it belongs to the selected playback. While it is set, auto-scroll is
    /// skipped and a header click does not send SelectAll.
    /// </summary>
    protected PlaybackCueHandle ContextCueHandle { get; set; }

    /// <summary>
    /// Flags each row whose CueHandle compares equal to the handle with == and scrolls the flagged
    /// row into view. If several rows match, the last one is scrolled to.
    /// </summary>
    private void UpdateContextCue(PlaybackCueHandle handle)
    {
      CueViewModel theContextCueViewModel = null;
      foreach (var cueViewModel in CueViewModelList)
      {
        cueViewModel.IsContextCue = cueViewModel.CueHandle == handle;
        if (cueViewModel.IsContextCue)
        {
          theContextCueViewModel = cueViewModel;
        }
      }

      if (Grid != null && theContextCueViewModel != null)
      {
        Grid.ScrollIntoView(theContextCueViewModel);
      }

      // Rows are flagged even for a cue from another playback, but only a cue of the selected
      // playback is kept as the context cue.
      if (handle == null || SelectedPlayback == null || handle.PlaybackId != SelectedPlayback.PlaybackId)
      {
        ContextCueHandle = null;
      }
      else
      {
        ContextCueHandle = handle;
      }
    }

    public ObservableCollection<CueViewModel> CueViewModelList
    {
      get => (ObservableCollection<CueViewModel>) GetValue(CueViewModelListProperty);
      set => SetValue(CueViewModelListProperty, value);
    }

    public bool TimeCodeDisplayMode
    {
      get => timeCodeDisplayMode;
      set
      {
        if (timeCodeDisplayMode != value)
        {
          timeCodeDisplayMode = value;

          foreach (var cueViewModel in CueViewModelList)
          {
            cueViewModel.TimeCodeDisplayMode = timeCodeDisplayMode;
          }
        }
      }
    }

    #endregion Protected Methods

    #region Public Properties

    /// <summary>
    /// Moves the selection and begin-edit handlers from the old grid to the new one, so only the
    /// current grid feeds selection handling. Dispose sets this to null to detach them.
    /// </summary>
    public DataGrid Grid
    {
      get => cueViewGrid;
      set
      {
        if (cueViewGrid != value)
        {
          if (cueViewGrid != null)
          {
            cueViewGrid.SelectedCellsChanged -= Grid_SelectedCellsChanged;
            cueViewGrid.BeginningEdit -= cueViewGrid_BeginningEdit;
          }

          cueViewGrid = value;

          if (cueViewGrid != null)
          {
            cueViewGrid.SelectedCellsChanged += Grid_SelectedCellsChanged;
            cueViewGrid.BeginningEdit += cueViewGrid_BeginningEdit;
          }
        }
      }
    }

    /// <summary>
    /// Stop double click editing of cells for selection
    /// </summary>
    private void cueViewGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
    {
      // Every edit is cancelled, so a double tap on a cell only selects it.
      e.Cancel = true;
    }

    /// <summary>
    /// Moves the Click handler to the new checkbox. Clicking it copies its state to the checkboxes
    /// in the other selected cells.
    /// </summary>
    public CheckBox CurrentEditedCheckBox
    {
      get => currentEditedCheckBox;
      set
      {
        if (currentEditedCheckBox != value)
        {
          if (currentEditedCheckBox != null)
          {
            currentEditedCheckBox.Click -= currentEditedCheckBox_Click;
          }
          currentEditedCheckBox = value;
          if (currentEditedCheckBox != null)
          {
            currentEditedCheckBox.Click += currentEditedCheckBox_Click;
          }
        }
      }
    }

    #endregion Public Properties

    #region Protected Properties

    protected override string MenuStackId => menuStackId;

    protected override string ProviderName => providerName;

    #endregion Protected Properties

    #region Dependency Properties

    /// <summary>
    /// OnViewModeChanged sets this true in Cues mode, together with GridVisibility false.
    /// </summary>
    public bool PlaybackOptionsPanelVisibility
    {
      get => (bool) GetValue(PlaybackOptionsPanelVisibilityProperty);
      set => SetValue(PlaybackOptionsPanelVisibilityProperty, value);
    }

    public static readonly DependencyProperty PlaybackOptionsPanelVisibilityProperty =
      DependencyProperty.Register("PlaybackOptionsPanelVisibility", typeof(bool), typeof(PlaybackViewControl),
                                  new UIPropertyMetadata(false));

    public bool GridVisibility
    {
      get => (bool) GetValue(GridVisibilityProperty);
      set => SetValue(GridVisibilityProperty, value);
    }

    public static readonly DependencyProperty GridVisibilityProperty =
      DependencyProperty.Register("GridVisibility", typeof(bool), typeof(PlaybackViewControl),
                                  new UIPropertyMetadata(true, GridVisibilityPropertyChanged));

    /// <summary>
    /// When the grid becomes visible again, AutoGenerateColumns is switched on and straight off.
    /// WPF generates columns from the items when it turns on and removes the generated ones when it
    /// turns off, leaving only the declared columns.
    /// </summary>
    private static void GridVisibilityPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
    {
      var instance = depObj as PlaybackViewControl;
      if (instance != null)
      {
        if ((bool) e.NewValue)
        {
          instance.Grid.AutoGenerateColumns = true;
          instance.Grid.AutoGenerateColumns = false;
        }
      }
    }

    #endregion Dependency Properties

    protected override void OnSyncPlaybackOptionsViewMenu()
    {
      // Brings the handle options window entry to the top of the options menu stack, pushing it if
      // it is absent.
      PlaybackOptionsMenuViewModel.Stack.PushOrRaise("Expert.HandleOptions.Window");
    }

    /// <summary>
    /// Binds each template column's Visibility to a converter that gets the column's
    /// VisibleForTypes string and ColumnId as its parameter. Visibility is re-evaluated whenever
    /// SelectedPlaybackType or SelectedFilterText changes. Exceptions are logged and not rethrown.
    /// </summary>
    public override void OnApplyTemplate()
    {
      try
      {
        base.OnApplyTemplate();
        Grid = Template.FindName("PlaybackView", this) as DataGrid;

        if (Grid != null)
        {
          foreach (var column in Grid.Columns)
          {
            var binding = new MultiBinding();

            binding.Converter = new PlaybackOfTypeAndColumnFilterConverter
                                {
                                  TrueValue = Visibility.Visible,
                                  FalseValue = Visibility.Collapsed,
                                };
            binding.ConverterParameter = new PlaybackOfTypeAndColumnFilterConverterParameter(GetVisibleForTypes(column),
                                                                                             GetColumnId(column));
            binding.Bindings.Add(new Binding("SelectedPlaybackType")
                                 {
                                   Source = this
                                 });
            binding.Bindings.Add(new Binding("SelectedFilterText")
                                 {
                                   Source = this
                                 });
            BindingOperations.SetBinding(column, DataGridColumn.VisibilityProperty, binding);
          }
        }
      }
      catch (Exception e)
      {
        ExceptionManager.LogException(e, TraceEventType.Error);
      }
    }

    public static string GetVisibleForTypes(DependencyObject obj)
    {
      return (string) obj.GetValue(VisibleForTypesProperty);
    }

    public static void SetVisibleForTypes(DependencyObject obj, string value)
    {
      obj.SetValue(VisibleForTypesProperty, value);
    }

    /// <summary>
    /// Attached to grid columns. The value is only passed to the visibility converter, and it
    /// defaults to an empty string.
    /// </summary>
    public static readonly DependencyProperty VisibleForTypesProperty =
      DependencyProperty.RegisterAttached("VisibleForTypes", typeof(string), typeof(PlaybackViewControl),
                                          new UIPropertyMetadata(string.Empty));

    public static CueProperties GetDisplayCueProperty(DependencyObject obj)
    {
      return (CueProperties) obj.GetValue(DisplayCuePropertyProperty);
    }

    public static void SetDisplayCueProperty(DependencyObject obj, CueProperties value)
    {
      obj.SetValue(DisplayCuePropertyProperty, value);
    }

    /// <summary>
    /// Attached to grid columns. Cells in columns left at None are ignored by selection, and header
    /// clicks on None or Other columns do nothing.
    /// </summary>
    public static readonly DependencyProperty DisplayCuePropertyProperty =
      DependencyProperty.RegisterAttached("DisplayCueProperty", typeof(CueProperties), typeof(PlaybackViewControl),
                                          new UIPropertyMetadata(CueProperties.None));

    public static PlaybackViewColumnIds GetColumnId(DependencyObject obj)
    {
      return (PlaybackViewColumnIds) obj.GetValue(GetColumnIdProperty);
    }

    public static void SetColumnId(DependencyObject obj, PlaybackViewColumnIds value)
    {
      obj.SetValue(GetColumnIdProperty, value);
    }

    /// <summary>
    /// Backs the attached property registered as "ColumnId", despite the field's name.
    /// </summary>
    public static readonly DependencyProperty GetColumnIdProperty =
      DependencyProperty.RegisterAttached("ColumnId", typeof(PlaybackViewColumnIds), typeof(PlaybackViewControl),
                                          new UIPropertyMetadata(PlaybackViewColumnIds.None));

    public CueProperties HighlightedCueProperty
    {
      get => (CueProperties) GetValue(HighlightedCuePropertyProperty);
      set => SetValue(HighlightedCuePropertyProperty, value);
    }

    /// <summary>
    /// Defaults to Other. The coerce callback maps None to Other.
    /// </summary>
    public static readonly DependencyProperty HighlightedCuePropertyProperty
      = DependencyProperty.Register("HighlightedCueProperty",
                                    typeof(CueProperties),
                                    typeof(PlaybackViewControl),
                                    new UIPropertyMetadata(CueProperties.Other, null, CoerceHighlightedCueProperty));

    /// <summary>
    /// None is stored as Other, so HighlightedCueProperty never reads back as None.
    /// </summary>
    public static object CoerceHighlightedCueProperty(DependencyObject dp, object value)
    {
      return value is CueProperties && (CueProperties) value == CueProperties.None ? CueProperties.Other : value;
    }

    /// <summary>
    /// Last vertical offset and viewport height seen by Grid_ScrollChanged. Both start at 0, so the
    /// margin logic in ScrollLiveCueIntoView is skipped until a scroll event arrives.
    /// </summary>
    private double scrollOffset;
    private double scrollWindow;

    protected override void OnPropertiesChanged()
    {
      // Calls from other threads are re-posted asynchronously through BeginInvoke instead of being
      // run inline.
      if (Dispatcher.CheckAccess())
      {
        if (Properties != null)
        {
          base.OnPropertiesChanged();

          // Checked before SelectedPlayback is updated, so it compares against the previous
          // selection. A mismatch returns the view to Cues mode.
          if (Properties.ContainsKey("ContextPlayback"))
          {
            var contextPlayback = Properties["ContextPlayback"].Value as PlaybackHandle;
            if (contextPlayback != SelectedPlayback)
            {
              PopOptionsView();
            }
          }

          if (Properties.ContainsKey("SelectedPlayback"))
          {
            SelectedPlayback = Properties["SelectedPlayback"].Value as PlaybackHandle;
          }

          // Read after SelectedPlayback, so UpdateContextCue checks the cue against the playback
          // that was just applied.
          if (Properties.ContainsKey("SelectedCue"))
          {
            UpdateContextCue(Properties["SelectedCue"].Value as PlaybackCueHandle);
          }

          if (Properties.ContainsKey("RowSelectionMode"))
          {
            RowSelectionMode = (bool) Properties["RowSelectionMode"].Value;
          }

          if (Properties.ContainsKey("ShowPalettes"))
          {
            ShowPalettes = (bool) Properties["ShowPalettes"].Value;
          }

          if (Properties.ContainsKey("ScrollLocked"))
          {
            ScrollLocked = (bool) Properties["ScrollLocked"].Value;
          }

          if (Properties.ContainsKey("ScrollOffset"))
          {
            AutoScrollOffsetProp = (AutoScrollOffset) Properties["ScrollOffset"].Value;
          }

          if (Properties.ContainsKey("ShowViewModeFilter"))
          {
            ViewModeVisibility = (bool) Properties["ShowViewModeFilter"].Value;
          }

          if (Properties.ContainsKey("ShowDropZones"))
          {
            // Drop zones are honoured only in Cues mode; other modes force them off.
            ShowDropZones = ViewMode == PlaybackViewMode.Cues ? (bool) Properties["ShowDropZones"].Value : false;
          }

          if (Properties.ContainsKey("SelectedCueProperty"))
          {
            // A None value is coerced to Other.
            HighlightedCueProperty = (CueProperties) Properties["SelectedCueProperty"].Value;
          }

          if (Properties.ContainsKey("TimeCodeDisplayMode"))
          {
            TimeCodeDisplayMode = (bool) Properties["TimeCodeDisplayMode"].Value;
          }
        }
      }
      else
      {
        Dispatcher.BeginInvoke((VoidHandler) OnPropertiesChanged);
      }
    }

    /// <summary>
    /// The first added cells of a gesture report the property to edit: Other in row mode,
    /// otherwise the column's DisplayCueProperty. SelectionStarted is set afterwards, so later
    /// changes during the same drag do not report it again. While the gesture is running, the
    /// current cells are sent as a preview selection.
    /// </summary>
    private void Grid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
    {
      if (!SelectionStarted && e.AddedCells.Count > 0)
      {
        if (RowSelectionMode)
        {
          RaiseCuePropertySelectedEvent(CueProperties.Other);
        }
        else
        {
          RaiseCuePropertySelectedEvent(GetDisplayCueProperty(e.AddedCells[0].Column));
        }
      }

      if (e.AddedCells.Count > 0)
      {
        SelectionStarted = true;
      }

      // Only the first selected cell's column is checked. If it is a None column, no preview is
      // sent for the gesture.
      if (SelectionStarted && Grid.SelectedCells.Count > 0)
      {
        if (GetDisplayCueProperty(Grid.SelectedCells[0].Column) != CueProperties.None)
        {
          SelectCells(Grid.SelectedCells, true);
        }
      }
    }

    /// <summary>
    /// Only None is suppressed; Other is sent on to mean "no property", which is how row
    /// selection mode is signalled.
    /// </summary>
    protected void RaiseCuePropertySelectedEvent(CueProperties selected)
    {
      if (selected != CueProperties.None)
      {
        ContextExecutor.FireEvent(ProviderName + ".CuePropertySelected",
                                  new ActionParameter("selectedProperty", selected));
      }
    }

    /// <summary>
    /// Keyed on HighlightedCueProperty, which coercion keeps from being None. Other fires
    /// nothing, and any property not listed falls to default, which opens the times editor.
    /// </summary>
    protected void RaiseSelectionEndEvent()
    {
      switch (HighlightedCueProperty)
      {
        // Coercion keeps None from reaching here. Other ends a selection without opening any
        // editor.
        case CueProperties.None:
        case CueProperties.Other:
          break;

        case CueProperties.Link:
          ContextExecutor.FireEvent(ProviderName + ".LinkPropertySelected");
          break;

        case CueProperties.Legend:
          ContextExecutor.FireEvent(ProviderName + ".LegendPropertySelected");
          break;

        // These four properties share the default branch and open the times editor.
        case CueProperties.FadeIn:
        case CueProperties.DelayIn:
        case CueProperties.FadeOut:
        case CueProperties.DelayOut:
        default:
          ContextExecutor.FireEvent(ProviderName + ".TimesPropertySelected");
          break;

        case CueProperties.LinkOffset:
          ContextExecutor.FireEvent(ProviderName + ".LinkOffsetPropertySelected");
          break;

        case CueProperties.Mode:
          ContextExecutor.FireEvent(ProviderName + ".OptionsPropertySelected");
          break;

        case CueProperties.Curve:
          ContextExecutor.FireEvent(ProviderName + ".CurvePropertySelected");
          break;

        case CueProperties.Autoload:
          ContextExecutor.FireEvent(ProviderName + ".AutoloadPropertySelected");
          break;

        case CueProperties.MacroLinks:
          ContextExecutor.FireEvent(ProviderName + ".MacroLinksPropertySelected");
          break;

        case CueProperties.Timecode:
          ContextExecutor.FireEvent(ProviderName + ".TimecodePropertySelected");
          break;

        case CueProperties.Notes:
          ContextExecutor.FireEvent(ProviderName + ".NotesPropertySelected");
          break;

        case CueProperties.Tracking:
          ContextExecutor.FireEvent(ProviderName + ".TrackingModePropertySelected");
          break;

        case CueProperties.MoveInDark:
          ContextExecutor.FireEvent(ProviderName + ".MoveInDarkPropertySelected");
          break;

        case CueProperties.MoveInDarkInhibit:
          ContextExecutor.FireEvent(ProviderName + ".MoveInDarkInhibitPropertySelected");
          break;

        // All three autoload timing properties open the same autoload times editor.
        case CueProperties.AutoloadDelay:
        case CueProperties.AutoloadFade:
        case CueProperties.AutoloadFadeOut:
          ContextExecutor.FireEvent(ProviderName + ".OpenAutoLoadTimes.Click");
          break;
        case CueProperties.Disabled:
          ContextExecutor.FireEvent(ProviderName + ".DisabledPropertySelected");
          break;

        case CueProperties.SpeedMultiplier:
          ContextExecutor.FireEvent(ProviderName + ".SpeedMultiplierPropertySelected");
          break;
      }
    }

    /// <summary>
    /// A null list means blank space was clicked. It is reported as cue id 0 of the selected
    /// playback; with no playback selected nothing is reported. A preview passes the sequence as
    /// given; a final selection casts it to Handle.
    /// </summary>
    protected void RaiseCueSelectedEvent(IEnumerable<PlaybackCueHandle> handleList, bool preview)
    {
      if (null != handleList)
      {
        if (preview)
        {
          ContextExecutor.FireEvent(ProviderName + ".CuesPreviewSelected",
                                    new ActionParameter("handleList", handleList));
        }
        else
        {
          // Cast wraps the sequence lazily, so the handles are cast only when the receiver
          // enumerates them.
          ContextExecutor.FireEvent(ProviderName + ".CueSelected",
                                    new ActionParameter("handles", handleList.Cast<Handle>()));
        }
      }
      else if (SelectedPlayback != null)
      {
        // A handle with cue id 0 in the selected playback stands for the blank area.
        ContextExecutor.FireEvent(ProviderName + ".BlankSpaceSelected",
                                  new ActionParameter("handles",
                                                      new List<Handle>
                                                      {
                                                        new PlaybackCueHandle(SelectedPlayback.PlaybackId, 0)
                                                      }));
      }
    }

    /// <summary>
    /// Set by the first added cells of a gesture and cleared on every left button release.
    /// </summary>
    protected bool SelectionStarted { get; set; }

    /// <summary>
    /// Three cases end a press. A running cell selection is finalised. A header click on a property
    /// column either starts that property or toggles it off. A click on bare ScrollViewer space
    /// reports blank space or a filter selection.
    /// </summary>
    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
    {
      // If we've been in the middle of a selection then finish it off
      if (SelectionStarted && !(e.OriginalSource is Button))
      {
        SelectCells(Grid.SelectedCells, false);
      }
      else
      {
        var clickedColumnHeader = VisualTreeHelperExtended.FindVisualParent<DataGridColumnHeader>(e.OriginalSource as DependencyObject);
        // If we have ben in the middle of a property change (i.e. link, time, etc)
        if (clickedColumnHeader != null && SelectedPlayback != null)
        {
          var displayCueProperty = GetDisplayCueProperty(clickedColumnHeader.Column);
          if (displayCueProperty != CueProperties.Other && displayCueProperty != CueProperties.None)
          {
            // Choosing a new property reports it, selects all cues when no context cue is set,
            // then opens the editor for the highlighted property.
            if (displayCueProperty != HighlightedCueProperty)
            {
              RaiseCuePropertySelectedEvent(displayCueProperty);

              if (ContextCueHandle == null)
              {
                RaiseSelectAllEvent();
              }

              RaiseSelectionEndEvent();
            }
            else
            {
              // Clicking the already highlighted header deselects all. That resets
              // HighlightedCueProperty to Other, so the following RaiseSelectionEndEvent fires
              // nothing.
              RaiseDeSelectAllEvent();
              RaiseSelectionEndEvent();
            }
          }
        }
        else if (e.Source is PlaybackViewControl && e.OriginalSource is ScrollViewer)
        {
          // Blank space inside the grid is reported like AddCue. A ScrollViewer outside the grid
          // selects the dropfilter filter instead.
          if (VisualTreeHelperExtended.FindVisualParent<DataGrid>(e.OriginalSource as DependencyObject) != null)
          {
            RaiseCueSelectedEvent(null, false);
          }
          else if (VisualTreeHelperExtended.FindVisualParent<ScrollViewer>(e.OriginalSource as DependencyObject)
                   != null)
          {
            ContextExecutor.BeginFireEvent(ProviderName + ".SelectPlaybackViewFilter",
                                           new ActionParameter("filterId", dropfilter.FilterId),
                                           new ActionParameter("handle", dropfilter),
                                           new ActionParameter("handles", dropfilter.ToEnumerable()));
          }
        }
      }
      // Every release ends the gesture and empties the grid's selection, so the next press starts
      // again from SelectedCellsChanged.
      SelectionStarted = false;

      // Clear the selection
      if (Grid != null)
      {
        Grid.SelectedCells.Clear();
      }

      base.OnPreviewMouseLeftButtonUp(e);
    }

    private void RaiseSelectAllEvent()
    {
      ContextExecutor.FireEvent(ProviderName + ".SelectAll");
    }

    private void RaiseDeSelectAllEvent()
    {
      ContextExecutor.FireEvent(ProviderName + ".DeSelectAll");
      // Resetting to Other means a later selection end opens no editor until a property is chosen
      // again.
      HighlightedCueProperty = CueProperties.Other;
    }

    /// <summary>
    /// Sends every item of the grid's ItemsSource as one final selection. The query casts each item
    /// to CueViewModel and runs lazily.
    /// </summary>
    protected void TopLeftCornerCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      if (Grid != null && Grid.ItemsSource != null)
      {
        var source = Grid.ItemsSource;
        var handleList = from CueViewModel model in source select model.CueHandle;
        RaiseCueSelectedEvent(handleList, false);
      }
    }

    /// <summary>
    /// UniqueList keeps a row with several selected cells from appearing twice, and cells in None
    /// columns are skipped. With no rows left, no cue event is sent, but a final selection still
    /// sends the selection end event.
    /// </summary>
    private void SelectCells(IEnumerable<DataGridCellInfo> cells, bool preview)
    {
      var cueViewModels = new UniqueList<CueViewModel>();
      foreach (var cell in from c in cells where GetDisplayCueProperty(c.Column) != CueProperties.None select c)
      {
        cueViewModels.Add(cell.Item as CueViewModel);
      }

      if (cueViewModels.Count > 0)
      {
        RaiseCueSelectedEvent(cueViewModels.Select(item => item.CueHandle), preview);
      }
      if (!preview)
      {
        RaiseSelectionEndEvent();
      }
    }

    /// <summary>
    /// Row buttons report their click only while drop zones are hidden. Filter buttons fire only
    /// when their handle is dropfilter. Cue shape buttons always report.
    /// </summary>
    protected override void DoButtonClick(Button button)
    {
      if (button != null)
      {
        if (button.DataContext is CueViewModel)
        {
          if (ShowDropZones == false)
          {
            RaiseButtonClickEvent(button.Name, ((CueViewModel) button.DataContext).CueHandle);
          }
        }
        else if (button.DataContext is PlaybackViewColumnsFilterButtonViewModel)
        {
          var model = (PlaybackViewColumnsFilterButtonViewModel) button.DataContext;
          if (model.Handle == dropfilter)
          {
            ContextExecutor.FireEvent(ProviderName + ".SelectPlaybackViewFilter",
                                      new ActionParameter("filterId", model.FilterId),
                                      new ActionParameter("handle", model.Handle),
                                      new ActionParameter("handles", model.Handle.ToEnumerable()));
          }
        }
        else if (button.DataContext is CueShapeViewModel)
        {
          RaiseButtonClickEvent(button.Name, ((CueShapeViewModel) button.DataContext).CueHandle);
        }
      }
    }

    /// <summary>
    /// Offset changes are only recorded. Only a change in viewport height queues the auto-scroll,
    /// so scrolling by hand does not snap back. For example, the first event with a height of 20
    /// against the stored 0 queues one scroll.
    /// </summary>
    protected void Grid_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      var callScroll = !(scrollWindow == e.ViewportHeight);

      scrollOffset = e.VerticalOffset;
      scrollWindow = e.ViewportHeight;

      if (callScroll)
      {
        workQueue.UniqueInvoke(100, ScrollLiveCueIntoViewCallback);
      }
    }

    /// <summary>
    /// Copies the clicked checkbox's state to the checkbox in each other selected cell. It finds
    /// each cell from the row index of the item's container and the column's display index.
    /// </summary>
    private void currentEditedCheckBox_Click(object sender, RoutedEventArgs e)
    {
      if (currentEditedCheckBox != null)
      {
        foreach (var selectedCell in Grid.SelectedCells)
        {
          var columnIndex = selectedCell.Column.DisplayIndex;
          var rowIndex = ((DataGridRow) Grid.ItemContainerGenerator.ContainerFromItem(selectedCell.Item)).GetIndex();
          var cell = Grid.GetCell(rowIndex, columnIndex);
          if (cell != null)
          {
            var checkBox = cell.GetVisualChild<CheckBox>();
            if ((checkBox != null) && (checkBox != currentEditedCheckBox))
            {
              checkBox.IsChecked = currentEditedCheckBox.IsChecked;
            }
          }
        }
      }
    }

    #region View Mode selection logic

    public static RoutedUICommand SelectViewMode = new RoutedUICommand("Select View", "SelectViewMode", typeof(PlaybackViewControl));

    public static RoutedUICommand AddCue = new RoutedUICommand("Add Cue", "AddCue", typeof(PlaybackViewControl));

    /// <summary>
    /// The parameter is either a PlaybackViewMode or a filter button model. A filter button forces
    /// Cues mode and then fires the filter selection. A mode recomputes ShowDropZones from
    /// Properties, which is on only in Cues mode.
    /// </summary>
    private void SelectViewModeExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if (e.Parameter is PlaybackViewMode)
      {
        ViewMode = (PlaybackViewMode) e.Parameter;
        ShowDropZones = ViewMode == PlaybackViewMode.Cues && Properties.ContainsKey("ShowDropZones") ? (bool) Properties["ShowDropZones"].Value : false;
      }
      else
      {
        ViewMode = PlaybackViewMode.Cues;
        var filter = (PlaybackViewColumnsFilterButtonViewModel) e.Parameter;
        ContextExecutor.FireEvent(ProviderName + ".SelectPlaybackViewFilter",
                                  new ActionParameter("filterId", filter.FilterId),
                                  new ActionParameter("handle", filter.Handle),
                                  new ActionParameter("handles", filter.Handle.ToEnumerable()));
      }
    }

    /// <summary>
    /// Reported the same way as a click on blank grid space: cue id 0 of the selected playback, or
    /// nothing when no playback is selected.
    /// </summary>
    private void AddCueExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      RaiseCueSelectedEvent(null, false);
    }

    public bool ViewModeVisibility
    {
      get => (bool) GetValue(ViewModeVisibilityProperty);
      set => SetValue(ViewModeVisibilityProperty, value);
    }

    public PlaybackViewMode ViewMode
    {
      get => (PlaybackViewMode) GetValue(ViewModeProperty);
      set => SetValue(ViewModeProperty, value);
    }

    public static readonly DependencyProperty ViewModeVisibilityProperty =
      DependencyProperty.Register("ViewModeVisibility", typeof(bool), typeof(PlaybackViewControl),
                                  new UIPropertyMetadata(true));

    public static readonly DependencyProperty ViewModeProperty =
      DependencyProperty.Register("ViewMode", typeof(PlaybackViewMode), typeof(PlaybackViewControl),
                                  new UIPropertyMetadata(PlaybackViewMode.Cues, OnViewModeChanged));

    /// <summary>
    /// Static callback that forwards to the instance handler below.
    /// </summary>
    private static void OnViewModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
      ((PlaybackViewControl) sender).OnViewModeChanged(args);
    }

    /// <summary>
    /// Cues mode shows the options panel and hides the grid, resets an invalid menu filter to
    /// "playback" and resyncs the filters. Other modes act only when leaving the panel: they hide
    /// it, show the grid and force a single options menu. The menu's visibility then follows the
    /// panel in both cases.
    /// </summary>
    private void OnViewModeChanged(DependencyPropertyChangedEventArgs args)
    {
      if (ViewMode == PlaybackViewMode.Cues)
      {
        RaiseForceSingularOptionsMenuEvent(false);
        OnSyncPlaybackOptionsViewMenu();
        if (!IsCurrentOptionFilterValid())
        {
          PlaybackOptionsMenuViewModel.SetStackGroupFilter("playback");
        }
        SyncOptionFilters();

        PlaybackOptionsPanelVisibility = true;
        GridVisibility = false;
      }
      else
      {
        if (PlaybackOptionsPanelVisibility)
        {
          // Animate out when coming from the options view.
          PlaybackOptionsPanelVisibility = false;
          GridVisibility = true;
          RaiseForceSingularOptionsMenuEvent(true);
        }
      }
      PlaybackOptionsMenuViewModel.IsVisible = PlaybackOptionsPanelVisibility;
      SyncColumnFilters();
    }

    #endregion View Mode selection logic

    #region Playback Info

    /// <summary>
    /// Picks the source by the SelectedPlaybackType string, which SetSelectedPlayback copies from
    /// the handle's HandleName.
    /// </summary>
    protected void OnSynchronise()
    {
      if (SelectedPlaybackType == "Programmer")
      {
        SynchroniseCuesFromProgrammer();
      }
      else
      {
        SyncroniseCuesWithPlayback();
      }
    }

    /// <summary>
    /// Each row is disposed before the list is emptied.
    /// </summary>
    protected override void OnClearInfo()
    {
      foreach (var cueViewModel in CueViewModelList)
      {
        cueViewModel.Dispose();
      }
      CueViewModelList.Clear();
    }

    /// <summary>
    /// Keeps at most one row, for the programmer's current cue. The inner block runs once, so
    /// listIndex ends at 1 when both handles resolve and at 0 otherwise, in which case every row is
    /// removed.
    /// </summary>
    private void SynchroniseCuesFromProgrammer()
    {
      try
      {
        var playbackId = Playbacks.Programmers.CurrentProgrammerIds.PlaybackId;
        var cueId = Playbacks.Programmers.CurrentProgrammerIds.CueId;

        var cueHandle = Playbacks.CueController.GetHandle(playbackId, cueId);
        var playbackHandle = Playbacks.GetPlaybackHandle(playbackId, true, true);

        int listIndex = 0;

        if (cueHandle != null && playbackHandle != null)
        {
          {
            if (listIndex >= CueViewModelList.Count)
            {
              var cueViewModel = new CueViewModel(playbackHandle, cueHandle)
                                 {
                                   ShowPalettes = ShowPalettes,
                                   TimeCodeDisplayMode = TimeCodeDisplayMode
                                 };
              CueViewModelList.Add(cueViewModel);
            }
            else
            {
              // Changed the cue
              CueViewModel item = CueViewModelList[listIndex];
              item.CueHandle = cueHandle;
              item.ShowPalettes = ShowPalettes;
              item.TimeCodeDisplayMode = TimeCodeDisplayMode;
              item.ParentPlayback = playbackHandle;
            }
            listIndex++;
          }
        }

        // All remaining cues have been deleted
        while (CueViewModelList.Count > listIndex)
        {
          // Trimming from the end avoids shifting the remaining items, and each removed row is
          // disposed first.
          CueViewModelList[CueViewModelList.Count - 1].Dispose();
          CueViewModelList.RemoveAt(CueViewModelList.Count - 1);
        }
      }
      catch (Exception e)
      {
        ExceptionManager.LogException(e, TraceEventType.Error);
      }
    }

    /// <summary>
    /// Matches rows to cues by position: row i is given the i-th cue id. Example: with 5 rows and a
    /// playback that now has 3 cues, rows 0 to 2 are updated and rows 4 and 3 are disposed and
    /// removed. With 7 cues, the 5 rows are updated and 2 are added. Any exception is logged and
    /// the list is left as far as it got.
    /// </summary>
    private void SyncroniseCuesWithPlayback()
    {
      try
      {
        // Check all the items in the cue list
        int listIndex = 0;
        if (PlaybackInfo != null && PlaybackInfo.PlaybackInfo != null)
        {
          var cues = PlaybackInfo.PlaybackInfo.Cues;
          foreach (int cueId in cues)
          {
            PlaybackCueHandle cueHandle = Playbacks.CueController.GetHandle(PlaybackInfo.PlaybackInfo.Id, cueId);
            if (listIndex >= CueViewModelList.Count)
            {
              var cueViewModel = new CueViewModel(SelectedPlayback, cueHandle)
                                 {
                                   ShowPalettes = ShowPalettes,
                                   TimeCodeDisplayMode = TimeCodeDisplayMode
                                 };
              CueViewModelList.Add(cueViewModel);
            }
            else
            {
              // Changed the cue
              CueViewModel item = CueViewModelList[listIndex];
              item.ShowPalettes = ShowPalettes;
              item.TimeCodeDisplayMode = TimeCodeDisplayMode;
              item.CueHandle = cueHandle;
              item.ParentPlayback = SelectedPlayback;
            }
            listIndex++;
          }
        }

        // All remaining cues have been deleted
        while (CueViewModelList.Count > listIndex)
        {
          CueViewModelList[CueViewModelList.Count - 1].Dispose();
          CueViewModelList.RemoveAt(CueViewModelList.Count - 1);
        }
      }
      catch (Exception e)
      {
        ExceptionManager.LogException(e, TraceEventType.Error);
      }
    }

    /// <summary>
    /// Always queues the rebuild on the dispatcher, even when already on the UI thread. It decides
    /// by the handle's HandleName rather than SelectedPlaybackType.
    /// </summary>
    protected void OnPlaybackInfo_Updated()
    {
      if (SelectedPlayback != null)
      {
        if (SelectedPlayback.HandleName == "Programmer")
        {
          Dispatcher.BeginInvoke((VoidHandler) SynchroniseCuesFromProgrammer);
        }
        else
        {
          Dispatcher.BeginInvoke((VoidHandler) SyncroniseCuesWithPlayback);
        }
      }
    }

    protected override void SyncPlaybackOptionsViewMenu()
    {
      // The menu sync is skipped while either the menu model or the selected playback is missing.
      if (PlaybackOptionsMenuViewModel != null && SelectedPlayback != null)
      {
        OnSyncPlaybackOptionsViewMenu();
        SyncOptionFilters();
      }
    }

    #endregion Protected Methods

    #region Public Properties

    /// <summary>
    /// Moves the CueCollectionUpdated subscription from the old info object to the new one. Setting
    /// null only detaches.
    /// </summary>
    public PlaybackStateInfo PlaybackInfo
    {
      get => playbackInfo;
      set
      {
        if (playbackInfo != value)
        {
          if (playbackInfo != null)
          {
            playbackInfo.CueCollectionUpdated -= playbackInfo_Updated;
          }
          playbackInfo = value;
          if (playbackInfo != null)
          {
            playbackInfo.CueCollectionUpdated += playbackInfo_Updated;
          }
        }
      }
    }

    private PlaybackStateInfo playbackInfo;

    public string SelectedPlaybackType
    {
      get => (string) GetValue(SelectedPlaybackTypeProperty);
      set => SetValue(SelectedPlaybackTypeProperty, value);
    }

    /// <summary>
    /// A change rebinds everything through SetSelectedPlayback, then syncs the options menu unless
    /// the control is disposed.
    /// </summary>
    public PlaybackHandle SelectedPlayback
    {
      get => selectedPlayback;
      set
      {
        if (selectedPlayback != value)
        {
          SetSelectedPlayback(value);

          if (!IsDisposed)
          {
            SyncPlaybackOptionsViewMenu();
          }
        }
      }
    }

    #endregion Public Properties

    #region Private Properties

    /// <summary>
    /// Deregisters from the old playback before switching. A new playback is registered and its
    /// Info wired up; SteppedPlaybackStateInfo is null when Info is not stepped, and the rows are
    /// then rebuilt. Null clears the info objects and the type string and disposes all rows.
    /// </summary>
    private void SetSelectedPlayback(PlaybackHandle value)
    {
      if (selectedPlayback != null)
      {
        selectedPlayback.DeRegisterInfoClient(this);
        if (selectedPlayback is CueListHandle)
        {
          Playbacks.CueLists.DeRegisterMoveInDarkNotification(selectedPlayback);
        }
      }

      selectedPlayback = value;
      if (selectedPlayback != null)
      {
        selectedPlayback.RegisterInfoClient(this);
        PlaybackInfo = selectedPlayback.Info;
        SteppedPlaybackStateInfo = selectedPlayback.Info as SteppedPlaybackStateInfo;
        if (value is CueListHandle)
        {
          Playbacks.CueLists.RegisterMoveInDarkNotification(value);
        }
        SelectedPlaybackType = selectedPlayback.HandleName;

        OnSynchronise();
      }
      else
      {
        PlaybackInfo = null;
        SteppedPlaybackStateInfo = null;
        SelectedPlaybackType = string.Empty;

        OnClearInfo();
      }

      if (!IsDisposed)
      {
        SyncColumnFilters();
      }

      if (PlaybackOptionsPanelVisibility)
      {
        // While the options panel is shown, a forced single options menu is raised with clearing
        // true when no playback remains.
        RaiseForceSingularOptionsMenuEvent(selectedPlayback == null);
      }
    }

    /// <summary>
    /// The event data is the deleted playback's id as EventArgs&lt;int&gt;. A match is cleared
    /// through the provider property, on the UI thread.
    /// </summary>
    protected override void OnPlaybackDeleted(object sender, EventArgs e)
    {
      if (SelectedPlayback != null)
      {
        if (SelectedPlayback.PlaybackId == ((EventArgs<int>) e).Data)
        {
          if (Dispatcher.CheckAccess())
          {
            RemoveSelectedPlayback();
          }
          else
          {
            Dispatcher.BeginInvoke((VoidHandler) RemoveSelectedPlayback);
          }
        }
      }
    }

    private void RemoveSelectedPlayback()
    {
      if (Provider != null)
      {
        Provider.SetProperty("Playbacks.Editor.SelectedPlayback", null);
      }
    }

    protected override bool IsCurrentOptionFilterValid()
    {
      // Reads the options menu stack's current group filter id and checks it against
      // ValidOptionFilters.
      return ValidOptionFilters.Contains(PlaybackOptionsMenuViewModel.Stack.GroupFilterId);
    }

    protected override void PopOptionsView()
    {
      // Setting Cues mode runs OnViewModeChanged, which shows the options panel and hides the
      // grid.
      ViewMode = PlaybackViewMode.Cues;
    }

    private void playbackInfo_Updated(object sender, EventArgs e)
    {
      OnPlaybackInfo_Updated();
    }

    public static readonly DependencyProperty SelectedPlaybackTypeProperty =
      DependencyProperty.Register("SelectedPlaybackType", typeof(string), typeof(PlaybackViewControl),
                                  new UIPropertyMetadata(string.Empty));

    private PlaybackHandle selectedPlayback;

    private void RaiseForceSingularOptionsMenuEvent(bool clearing)
    {
      // Carries the current SelectedPlayback, which may be null, and whether the options are being
      // cleared.
      ContextExecutor.BeginFireEvent(ForceSingularOptionsEventId, new ActionParameter("playback", SelectedPlayback),
                                     new ActionParameter("clearing", clearing));
    }

    /// <summary>
    /// Detaches the playback info and the checkbox and grid handlers, then clears SelectedPlayback,
    /// which deregisters from the playback and disposes all rows before the base class disposes.
    /// </summary>
    public override void Dispose()
    {
      PlaybackInfo = null;
      SteppedPlaybackStateInfo = null;

      CurrentEditedCheckBox = null;
      Grid = null;
      SelectedPlayback = null;

      base.Dispose();
    }
    #endregion Private Properties
  }
}
