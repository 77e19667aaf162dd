/*
 * Shows the DMX channels of one selected line and which fixture control drives each channel,
 * alongside a simpler port view model and a net-assignment screen control. DmxView takes its
 * controllers and filter settings from its Properties bag in OnPropertiesChanged, and writes
 * filter and line changes back to it. Fill rebuilds the line list and the channel rows from the
 * DmxController and the FixtureController. Fixture and handle events, line selection and filter
 * changes all lead back to Fill, mostly posted through the Dispatcher. Live output values arrive
 * separately through the LineInfo Updated event.
 */
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.Controls.Dmx;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Weltezo.Titan.Controllers.Handles;
using Weltezo.Screens.Touch.Controls.PatchDisplay;
using System.Diagnostics;
using Weltezo.General.ExceptionHandling;
using Weltezo.Acw;

namespace Weltezo.Screens.Touch.Controls
{
  /// <summary>
  /// Screen control that lists the DMX lines and, for the chosen line, one row per channel,
  /// filtered by fixture model and by control group.
  /// </summary>
  [LayoutControl("DmxViewControl")]
  public class DmxView : SkinableScreenControl
  {
    /// <summary>
    /// Registers the dependency properties, the default style and a class handler, so any Selector
    /// selection change raised inside a DmxView reaches OnCurrentDmxLineChanged.
    /// </summary>
    static DmxView()
    {
      FixtureTypeFiltersProperty = DependencyProperty.Register("FixtureTypeFilters", typeof(ObservableCollection<FixtureTypeViewModel>), typeof(DmxView), new PropertyMetadata(new ObservableCollection<FixtureTypeViewModel>()));
      FixtureTypeFiltersVisibilityProperty = DependencyProperty.Register("FixtureTypeFiltersVisibility", typeof(bool), typeof(DmxView), new UIPropertyMetadata(false));
      // A value of 0 means no fixture-type filter; Fill treats 0 as every model. Changes run
      // OnSelectedFixtureTypeIdChanged.
      SelectedFixtureTypeIdProperty = DependencyProperty.Register("SelectedFixtureTypeId", typeof(int), typeof(DmxView), new UIPropertyMetadata(0, OnSelectedFixtureTypeIdChanged));
      AttributeFiltersVisibilityProperty = DependencyProperty.Register("AttributeFiltersVisibility", typeof(bool), typeof(DmxView), new UIPropertyMetadata(false));
      // Defaults to the full mask, so every control group passes the HasFlag test in Fill.
      SelectedAttributeProperty = DependencyProperty.Register("SelectedAttributeFilter", typeof(AcwRecordMask), typeof(DmxView), new UIPropertyMetadata(AcwRecordMask.All, OnSelectedAttributeFilterChanged));


      DmxChannelsOnCurrentLineProperty = DependencyProperty.Register("DmxChannelsOnCurrentLine", typeof(ObservableCollection<DmxChannelViewModel>), typeof(DmxView), new UIPropertyMetadata(null));
      AvailableDmxLinesProperty = DependencyProperty.Register("AvailableDmxLines", typeof(ObservableCollection<DmxViewLineViewModel>), typeof(DmxView), new UIPropertyMetadata(null));


      DefaultStyleKeyProperty.OverrideMetadata(typeof(DmxView), new FrameworkPropertyMetadata(typeof(DmxView)));
      EventManager.RegisterClassHandler(typeof(DmxView), Selector.SelectionChangedEvent, new RoutedEventHandler(OnCurrentDmxLineChanged));
    }

    public DmxView()
    {
      // Each instance gets its own collections, so no collection is shared between views.
      FixtureTypeFilters = new ObservableCollection<FixtureTypeViewModel>();
      DmxChannelsOnCurrentLine = new ObservableCollection<DmxChannelViewModel>();
      AvailableDmxLines = new ObservableCollection<DmxViewLineViewModel>();
    }

    /// <summary>
    /// Moves the HandlesReset subscription from the old controller to the new one. A reset queues a
    /// full Fill.
    /// </summary>
    public HandleController Handles
    {
      get => handles;
      set
      {
        if( handles != value )
        {
          if( handles != null )
          {
            handles.HandlesReset -= OnHandlesReset;
          }

          handles = value;

          if( handles != null )
          {
            handles.HandlesReset += OnHandlesReset;
          }
        }
      }
    }
    /// <summary>
    /// Only set from the "DmxController" property entry. The LineInfo setter and Fill both depend
    /// on it being set.
    /// </summary>
    protected DmxController DmxController { get; set; }

    /// <summary>
    /// Swapping the line info moves the Updated subscription and the client registration on the
    /// DmxController from the old line to the new one. Setting null only deregisters, as Dispose
    /// does.
    /// </summary>
    public DmxLineStateInfo LineInfo
    {
      get => lineInfo;
      set
      {
        if( lineInfo != value )
        {
          if( lineInfo != null )
          {
            lineInfo.Updated -= lineInfo_Updated;
            DmxController.DeRegisterDmxLineClient( this, lineInfo.Line );
          }

          lineInfo = value;

          if( lineInfo != null )
          {
            lineInfo.Updated += lineInfo_Updated;
            DmxController.RegisterDmxLineClient( this, lineInfo.Line );
          }
        }
      }
    }

    /// <summary>
    /// Posts the refresh to the view's dispatcher, so the channel rows are only changed on that
    /// thread.
    /// </summary>
    private void lineInfo_Updated( object sender, EventArgs e )
    {
      Dispatcher.BeginInvoke( new VoidHandler( FillFromDmxLineInfo ) );
    }

    private void FillFromDmxLineInfo()
    {
      // Rows keep their previous output when there is no data or the data is marked stale.
      if(
        LineInfo != null
        && LineInfo.Data != null
        && !LineInfo.Stale
      )
      {
        foreach( DmxChannelViewModel channel in DmxChannelsOnCurrentLine )
        {
          // The loop stops at the first row whose Line minus one is not the info's line, or whose
          // Address minus one falls outside Data. Rows after that point are left unchanged.
          if( channel.Line - 1 != LineInfo.Line || channel.Address - 1 >= LineInfo.Data.Length )
          {
            break;
          }

          channel.Output = LineInfo.Data[channel.Address - 1];
        }
      }
    }

    private void OnHandlesReset( object sender, EventArgs e )
    {
      Dispatcher.BeginInvoke( new Action( () => Fill() ) );
    }

    public FixtureController Fixtures
    {
      get => fixtures;
      // Attaching a controller subscribes to its patch events, then adds the command bindings,
      // syncs the filters and runs Fill. Fill does nothing until DmxController is set.
      protected set
      {
        if( fixtures != value )
        {
          if( fixtures != null )
          {
            fixtures.FixturesPatched -= fixtures_FixturesPatched;
            fixtures.FixtureDeleted -= fixtures_FixtureDeleted;
            fixtures.FixtureRepatched -= fixtures_FixtureRepatched;
            fixtures.FixtureExchanged -= fixtures_FixtureExchanged;
          }

          fixtures = value;

          if( fixtures != null )
          {
            fixtures.FixturesPatched += fixtures_FixturesPatched;
            fixtures.FixtureDeleted += fixtures_FixtureDeleted;
            fixtures.FixtureRepatched += fixtures_FixtureRepatched;
            fixtures.FixtureExchanged += fixtures_FixtureExchanged;
            BuildChannels();
            Fill();
          }
        }
      }
    }

    /// <summary>
    /// Each handler posts two items in order, so the filter list is rebuilt before Fill runs.
    /// </summary>
    private void fixtures_FixtureDeleted( object sender, EventArgs e )
    {
      Dispatcher.BeginInvoke( new VoidHandler( SyncFixtureTypeFilters ) );
      Dispatcher.BeginInvoke( new VoidHandler( Fill ) );
    }

    private void fixtures_FixturesPatched( object sender, EventArgs e )
    {
      Dispatcher.BeginInvoke( new VoidHandler( SyncFixtureTypeFilters ) );
      Dispatcher.BeginInvoke( new VoidHandler( Fill ) );
    }

    void fixtures_FixtureRepatched( object sender, FixtureRepatchedEventArgs e )
    {
      Dispatcher.BeginInvoke( new VoidHandler( SyncFixtureTypeFilters ) );
      Dispatcher.BeginInvoke( new VoidHandler( Fill ) );
    }

    void fixtures_FixtureExchanged( object sender, EventArgs<IEnumerable<int>> e )
    {
      Dispatcher.BeginInvoke( new VoidHandler( SyncFixtureTypeFilters ) );
      Dispatcher.BeginInvoke( new VoidHandler( Fill ) );
    }


    /// <summary>
    /// One-based line number; Fill subtracts one to get the line index. The equality guard stops
    /// loops when the value is written back into Properties or comes back from a list-box
    /// selection.
    /// </summary>
    public int CurrentDmxLine
    {
      get => currentDmxLine;
      set
      {
        if( currentDmxLine != value )
        {
          currentDmxLine = value;
          this.Properties["CurrentDmxLine"].Value = value;
          // Selects the matching entry in the line list box once queued work has run.
          Dispatcher.BeginInvoke( new IntHandler( SetSelectedDmxLine ), currentDmxLine );
        }
      }
    }

    protected override void OnPropertiesChanged()
    {
      base.OnPropertiesChanged();

      // The method only reads Properties on the dispatcher thread. A call from another thread
      // re-posts itself there.
      if( Dispatcher.CheckAccess() )
      {
        if( Properties != null )
        {
          // Fixtures is applied before DmxController further down. On the first pass, the Fill run
          // by the Fixtures setter therefore has no controller to use.
          if( Properties.ContainsKey( "Fixtures" ) )
          {
            Fixtures = (FixtureController)Properties["Fixtures"].Value;
          }

          if( Properties.ContainsKey( "Handles" ) )
          {
            Handles = (HandleController)Properties["Handles"].Value;
          }

          if( Properties.ContainsKey( "CurrentDmxLine" ) )
          {
            CurrentDmxLine = (int)Properties["CurrentDmxLine"].Value;
          }

          if( Properties.ContainsKey( "SelectedFixtureTypeFilter" ) )
          {
            SelectedFixtureTypeId = (int)Properties["SelectedFixtureTypeFilter"].Value;
          }

          if( Properties.ContainsKey( "ShowSelectedFixtureTypeFilter" ) )
          {
            FixtureTypeFiltersVisibility = (bool)Properties["ShowSelectedFixtureTypeFilter"].Value;

            // Hiding the fixture-type filter resets it to 0, so a hidden filter cannot keep rows
            // out of the list.
            if( !FixtureTypeFiltersVisibility )
            {
              SelectedFixtureTypeId = 0;
            }
          }

          if( Properties.ContainsKey( "SelectedAttributeFilter" ) )
          {
            SelectedAttributeFilter = (AcwRecordMask)Properties["SelectedAttributeFilter"].Value;
          }

          if( Properties.ContainsKey( "ShowSelectedAttributeFilter" ) )
          {
            AttributeFiltersVisibility = (bool)Properties["ShowSelectedAttributeFilter"].Value;

            // Hiding the attribute filter restores the full mask for the same reason.
            if( !AttributeFiltersVisibility )
            {
              SelectedAttributeFilter = AcwRecordMask.All;
            }
          }

          // An entry of another type leaves DmxController null, which turns Fill into a no-op.
          if( Properties.TryGetValue( "DmxController", out ActionParameter param ) )
          {
            DmxController = param.Value as DmxController;
          }
        }
      }
      else
      {
          Dispatcher.BeginInvoke( new VoidHandler( OnPropertiesChanged ) );
      }
    }

    public static readonly DependencyProperty FixtureTypeFiltersProperty;

    public ObservableCollection<FixtureTypeViewModel> FixtureTypeFilters
    {
      get => (ObservableCollection<FixtureTypeViewModel>)GetValue( FixtureTypeFiltersProperty );
      set => SetValue( FixtureTypeFiltersProperty, value );
    }

    protected void SyncFixtureTypeFilters()
    {
      // Rebuilds the filter list as the all-types entry followed by the patched models, sorted by
      // name. "Dimmer" is keyed as an empty string so it sorts first: models Spot, Dimmer and Wash
      // give All, Dimmer, Spot, Wash. The update lambda gives each entry the patch as its colour
      // provider and its model info.
      FixtureTypeFilters.SyncModels(
        Enumerable.Prepend(Fixtures.FixtureModels.Values.OrderBy( ( AcwFixtureModelInformation type ) => type.Model == "Dimmer" ? string.Empty : type.Model ),
          FixtureTypeViewModel.AllTypesInfo
        ),
        ( AcwFixtureModelInformation type, FixtureTypeViewModel model ) =>
        {
          model.ColourProvider = Fixtures.Patch;
          model.Info = type;
        }
      );

    }

    public static readonly DependencyProperty FixtureTypeFiltersVisibilityProperty;

    public bool FixtureTypeFiltersVisibility
    {
      get => (bool)GetValue( FixtureTypeFiltersVisibilityProperty );
      set => SetValue( FixtureTypeFiltersVisibilityProperty, value );
    }

    public static readonly DependencyProperty SelectedFixtureTypeIdProperty;

    public int SelectedFixtureTypeId
    {
      get => (int)GetValue( SelectedFixtureTypeIdProperty );
      set => SetValue( SelectedFixtureTypeIdProperty, value );
    }

    public static readonly DependencyProperty AttributeFiltersVisibilityProperty;

    public bool AttributeFiltersVisibility
    {
      get => (bool)GetValue( AttributeFiltersVisibilityProperty );
      set => SetValue( AttributeFiltersVisibilityProperty, value );
    }

    public static readonly DependencyProperty SelectedAttributeProperty;

    public AcwRecordMask SelectedAttributeFilter
    {
      get => (AcwRecordMask)GetValue( SelectedAttributeProperty );
      set => SetValue( SelectedAttributeProperty, value );
    }

    protected void SetFixtureTypeFilterExecuted( object sender, ExecutedRoutedEventArgs e )
    {
      // Negative ids are ignored, so the command cannot set an out-of-range filter.
      int modelId = (int)e.Parameter;
      if( modelId >= 0 )
      {
        SelectedFixtureTypeId = modelId;
      }
    }

    protected void SetAttributeFilterExecuted( object sender, ExecutedRoutedEventArgs e )
    {
      AcwRecordMask attribute = 0;
      // The parameter's text is parsed as an AcwRecordMask name or number. If parsing fails, the
      // filter stays as it was.
      if(Enum.TryParse( e.Parameter.ToString(), out attribute ) )
      {
        SelectedAttributeFilter = attribute;
      }
    }

    private static void OnSelectedFixtureTypeIdChanged( object sender, DependencyPropertyChangedEventArgs args )
    {
      (sender as DmxView).OnSelectedFixtureTypeIdChanged( args );
    }

    protected void OnSelectedFixtureTypeIdChanged( DependencyPropertyChangedEventArgs args )
    {
      // The new id is stored back into Properties, then the rows are rebuilt with it. The callback
      // only fires when the value actually changes.
      Properties["SelectedFixtureTypeFilter"].Value = SelectedFixtureTypeId;
      Fill();
    }

    private static void OnSelectedAttributeFilterChanged( object sender, DependencyPropertyChangedEventArgs args )
    {
      (sender as DmxView).OnSelectedAttributeFilterChanged( args );
    }

    protected void OnSelectedAttributeFilterChanged( DependencyPropertyChangedEventArgs args )
    {
      Properties["SelectedAttributeFilter"].Value = SelectedAttributeFilter;
      Fill();
    }

    private void SetSelectedDmxLine( int currentDmxLine )
    {
      // Does nothing before the template supplies the list box, or when no entry has the requested
      // line number.
      if( dmxListBox != null )
      {
        foreach( DmxViewLineViewModel lineViewModel in AvailableDmxLines )
        {
          if( lineViewModel.DmxLine == currentDmxLine )
          {
            dmxListBox.SelectedItem = lineViewModel;
            break;
          }
        }
      }
    }

    public override void OnApplyTemplate()
    {
      try
      {
        base.OnApplyTemplate();
        // The list box is looked up by its part name. If it is missing, line selection from code
        // does nothing, while Fill still builds the rows.
        dmxListBox = Template.FindName( "PART_DmxLineListBox", this ) as ListBox;
        Fill();
      }
      catch( Exception ex )
      {
        // Template errors are logged rather than thrown, so the control still appears.
        ExceptionManager.LogException( ex, TraceEventType.Error );
      }
    }

    void BuildChannels()
    {
      // Adds the command bindings each time it runs. It runs from the Fixtures setter whenever a
      // non-null controller is attached.
      CommandBindings.Add( new CommandBinding( GlobalUICommands.SetFixtureTypeFilter, SetFixtureTypeFilterExecuted ) );
      CommandBindings.Add( new CommandBinding( GlobalUICommands.SetAttributeFilter, SetAttributeFilterExecuted ) );
      SyncFixtureTypeFilters();
    }

    private static void OnCurrentDmxLineChanged( object sender, RoutedEventArgs e )
    {
      DmxView dmxView = sender as DmxView;

      if( dmxView != null )
      {
        // The source is cast to ListBox. A selected item that is not a DmxViewLineViewModel gives
        // null, which UpdateDmxLine ignores.
        ListBox listBox = (ListBox)e.OriginalSource;
        dmxView.UpdateDmxLine( listBox.SelectedItem as DmxViewLineViewModel );
      }
    }

    private void UpdateDmxLine( DmxViewLineViewModel currentDmxLine )
    {
      if( currentDmxLine != null )
      {
        CurrentDmxLine = currentDmxLine.DmxLine;
        Fill();
      }
    }

    private void Fill()
    {
      int newLine = CurrentDmxLine - 1;

      if( DmxController != null )
      {
        // Refreshes the controller's line list so DfeLines is current before it is read.
        DmxController.UpdateLines();

        int maxLine = 0;
        Dictionary<int, AcwLineInformation> lineInfo = new Dictionary<int, AcwLineInformation>();

        foreach( var l in DmxController.DfeLines )
        {
          lineInfo[l.Number] = l;
          if( l.Number > maxLine )
          {
            maxLine = l.Number;
          }
        }

        AvailableDmxLines.SyncModels(
          Enumerable.Range( 0, maxLine + 1 ), // +1 to ensure we obtain at least the max line number register
          ( int i, DmxViewLineViewModel model ) =>
          {
            model.DmxLine = i + 1;
            if( lineInfo.TryGetValue( i, out AcwLineInformation line ) )
            {
              model.IsEmpty = line.Utilisation == 0;
            }
            else
            {
              model.IsEmpty = true;
            }
          }
        );

        Dictionary<DmxAssignment, FixtureControlStateInfo> relevantData = new Dictionary<DmxAssignment, FixtureControlStateInfo>();
        foreach( FixtureStateInfo info in Fixtures.GetAllInfo() )
        {
          // Skips fixtures with missing info, a parked address, or a non-zero Output on their own
          // DMX address.
          if( info == null || info.FixtureInfo == null || info.DmxAddress.IsParked() || info.FixtureInfo.DmxAddress.Output != 0 )
          {
            continue;
          }

          if(
            ( SelectedFixtureTypeId == 0 || info.ModelId == SelectedFixtureTypeId )
          )
          {
            // Only fixtures on the current line index contribute their own controls. Each channel
            // offset is added to the absolute start address; if two controls claim one address,
            // the later one wins.
            if( info.DmxAddress.Universe == newLine )
            {
              int address = info.FixtureInfo.DmxAddress.AbsoluteAddress();
              foreach( FixtureControlStateInfo control in info.Controls )
              {
                // A control is shown only when its group bit is set in the mask. AcwRecordMask.All
                // admits every group.
                if( SelectedAttributeFilter.HasFlag( control.ControlInfo.Group ) )
                {
                  foreach( int offset in control.ControlInfo.ChannelOffsets )
                  {
                    int dmxAddress = offset + address;
                    relevantData[new DmxAssignment( dmxAddress )] = control;
                  }
                }
              }
            }

            // Handle extra dimmers assigned to the fixture.
            if( info.FixtureInfo.AdditionalDimmers != null && info.FixtureInfo.AdditionalDimmers.Count > 0 )
            {
              // Extra dimmer addresses on the current line are mapped to the control whose id is
              // 16. This does not depend on the fixture's own line or on the attribute filter. A
              // fixture with no such control adds none.
              FixtureControlStateInfo dimmerControl =
                (FixtureControlStateInfo)info.Controls.FirstOrDefault( ( IControlStateInfo c ) => c.ControlInfo.Id == 16 );

              if(dimmerControl != null)
              {
                foreach( var extra in info.FixtureInfo.AdditionalDimmers )
                {
                  if( extra.Universe == newLine )
                  {
                    relevantData[extra] = dimmerControl;
                  }
                }
              }
            }
          }
        }

        IEnumerable<DmxAssignment> channels;
        // With no type filter and a mask of 511, all 512 channels are listed. Otherwise only
        // channels with an entry in relevantData are listed.
        if(SelectedFixtureTypeId != 0  || (int)SelectedAttributeFilter != 511)
        {
          // Only display handled channels if we need to
          channels = Enumerable.Range( 0, 512 ).Select( ( int i ) => new DmxAssignment( newLine, i ) ).Where( (DmxAssignment i) => relevantData.ContainsKey( i ) );
        }
        else
        {
          // We want to see all channels as well as any that have a handle. 
          channels = Enumerable.Range( 0, 512 ).Select( ( int i ) => new DmxAssignment( newLine, i ) );
        }

        // Fetching the line info for the new index moves the Updated subscription and the client
        // registration via the LineInfo setter.
        LineInfo = DmxController.GetDmxLineInfo( newLine );

        DmxChannelsOnCurrentLine.SyncModels(
          channels,
          ( DmxAssignment address, DmxChannelViewModel model ) =>
          {
            // Rows with a matching control get its fixture handle and the current output. Other
            // rows lose any handle and control, but keep their last Output.
            if( relevantData.TryGetValue( address, out FixtureControlStateInfo control ) )
            {
              model.Handle = Fixtures.GetFixtureHandle( control.FixtureId );
              model.Control = control;
              if( LineInfo.Data != null )
              {
                model.Output = LineInfo.Data[address.Address];
              }
            }
            else
            {
              model.Handle = null;
              model.Control = null;
            }
            model.ChannelDmxAddress = address;
            model.Controller = Handles;
          }
        );
      }
    }

    public static readonly DependencyProperty DmxChannelsOnCurrentLineProperty;

    public ObservableCollection<DmxChannelViewModel> DmxChannelsOnCurrentLine
    {
      get => (ObservableCollection<DmxChannelViewModel>)GetValue( DmxChannelsOnCurrentLineProperty );
      set => SetValue( DmxChannelsOnCurrentLineProperty, value );
    }

    public static readonly DependencyProperty AvailableDmxLinesProperty;

    public ObservableCollection<DmxViewLineViewModel> AvailableDmxLines
    {
      get => (ObservableCollection<DmxViewLineViewModel>)GetValue( AvailableDmxLinesProperty );
      set => SetValue( AvailableDmxLinesProperty, value );
    }

    /// <summary>
    /// Setting Fixtures, LineInfo and Handles to null runs their setters, which unsubscribe events
    /// and deregister the line client. The line view models are then disposed before the base
    /// class.
    /// </summary>
    public override void Dispose()
    {
      Fixtures = null;
      LineInfo = null;
      AvailableDmxLines.DisposeAndClear();
      Handles = null;
      base.Dispose();
    }

    private ListBox dmxListBox;
    private HandleController handles;
    private DmxLineStateInfo lineInfo;
    private FixtureController fixtures;
    private int currentDmxLine;
  }

  /// <summary>
  /// Port view model whose DisplayString is the one-based line number, or an empty string when Line
  /// is null.
  /// </summary>
  public class PhysicalDmxPortViewModel : ViewModelBase
  {
    public string Label
    {
      get => label;
      set
      {
        if( label != value )
        {
          label = value;
          OnPropertyChanged( "Label" );
          UpdateDisplayString();
        }
      }
    }

    public int? Line
    {
      get => line;
      set
      {
        if( line != value )
        {
          line = value;
          OnPropertyChanged( "Line" );
          UpdateDisplayString();
        }
      }
    }

    void UpdateDisplayString()
    {
      DisplayString = Line == null ? string.Empty : string.Format( "{0}", (Line.Value + 1) );
    }

    public string DisplayString
    {
      get => displayString;
      set
      {
        if( displayString != value )
        {
          displayString = value;
          OnPropertyChanged( "DisplayString" );
        }
      }
    }

    string label;
    int? line;
    string displayString;
  }

  /// <summary>
  /// Screen control that raises "Cancel" and "Retry" events through the context executor and shows
  /// whether all DMX lines loaded without an error highlight.
  /// </summary>
  [LayoutControl( "titanNetAssignmentControl" )]
  public class TitanNetAssignmentControl : TitanNetBaseControl
  {
    public static readonly DependencyProperty LoadOkProperty;

        public static RoutedUICommand Retry;

    static TitanNetAssignmentControl()
    {
      LoadOkProperty = DependencyProperty.Register( "LoadOk", typeof( bool ), typeof( TitanNetAssignmentControl ), new UIPropertyMetadata( false ) );
      Retry = new RoutedUICommand( "Retry", "Retry", typeof( TitanNetAssignmentControl ) );
      DefaultStyleKeyProperty.OverrideMetadata( typeof( TitanNetAssignmentControl ), new FrameworkPropertyMetadata( typeof( TitanNetAssignmentControl ) ) );
    }

    public TitanNetAssignmentControl()
    {
      CommandBindings.Add( new CommandBinding( ApplicationCommands.New, NewExecuted ) );
      CommandBindings.Add( new CommandBinding( Retry, RetryExecuted ) );
      // Events are registered only when ProviderBase.Executor exists; otherwise nothing is
      // registered.
      RegisterInterface();
    }

    protected override void RegisterInterface()
    {
      // Register Events/Variables..
      if( ProviderBase.Executor != null )
      {
        Provider.TryRegisterEvent( "Cancel" );
        Provider.TryRegisterEvent( "Retry" );
      }
    }

    protected override void UpdateViewModels()
    {
      base.UpdateViewModels();

      if( DmxLines != null )
      {
        // True only when no line has ErrorHighlight set; an empty list also gives true. A null
        // DmxLines leaves LoadOk unchanged.
        LoadOk = DmxLines.All( l => !l.ErrorHighlight );
      }
    }

    public bool LoadOk
    {
      get => (bool)GetValue( LoadOkProperty );
      set
      {
        SetValue( LoadOkProperty, value );
      }
    }

    /// <summary>
    /// The New command is bound here and raises the "Cancel" event, not a new-item action.
    /// </summary>
    public void NewExecuted( object sender, ExecutedRoutedEventArgs e )
    {
      ContextExecutor.FireEvent( "Cancel" );
    }

    void RetryExecuted( object sender, ExecutedRoutedEventArgs e )
    {
      ContextExecutor.FireEvent( "Retry" );
    }
  }
}
