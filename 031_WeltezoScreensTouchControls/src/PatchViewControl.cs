/*
 * Backs the touch patch screen: it wraps the dependency properties for the fixture, DMX-line,
 * personality and column-selection state, and reacts when the fixture type, selected column or
 * view mode changes. Changing the view mode clears mapping menus, then refreshes RDM data,
 * personalities, the mapping grid or the curve filters, queueing the slower work on workQueue or
 * the dispatcher. The DMX usage bar is built by turning patched fixtures, sorted by address, into
 * used, free and line-break ranges that are synced into CurrentDmxLineUseage. Pointer events over
 * those ranges drive an info popup. The personality search combines make/model constraints with
 * one regex per typed word, rebuilt on each refresh. Named buttons are turned into ContextExecutor
 * events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.Controls.PatchDisplay;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;



namespace Weltezo.Screens.Touch.Controls
{
	public partial class PatchView : SkinableScreenControl, IPatchViewFilter
	{
		#region Fixture Filter Button

		public ObservableCollection<FixturePatchViewModel> PatchedFixtures
		{
			get { return (ObservableCollection<FixturePatchViewModel>)GetValue( PatchView.PatchedFixturesProperty ); }
			set { SetValue( PatchView.PatchedFixturesProperty, value ); }
		}

		public ObservableCollection<FixturePatchViewModel> FilteredFixtures
		{
			get { return (ObservableCollection<FixturePatchViewModel>)GetValue( PatchView.FilteredFixturesProperty ); }
			set { SetValue( PatchView.FilteredFixturesProperty, value ); }
		}

		/// <summary>
		/// Stores the new id in FixtureTypeFilter and keeps the "FixtureType" entry in the filters
		/// dictionary in step with it: the entry is removed for id 0 and stored otherwise.
		/// Filtering and the line list are redone later at Render priority. The mapping grid resync
		/// runs right away, so it happens before that deferred Filter call.
		/// </summary>
		private void OnSelectedFixtureTypeIdChanged( DependencyPropertyChangedEventArgs args )
		{
			var id = (int)args.NewValue;

			if( FixtureTypeFilter != null )
			{
				FixtureTypeFilter.FixtureTypeId = id;

				// The filter's own value is tested after assignment, so any adjustment the setter
				// makes decides whether the entry is kept.
				if( FixtureTypeFilter.FixtureTypeId == 0 )
				{
					filters.Remove( "FixtureType" );
				}
				else
				{
					filters[ "FixtureType" ] = FixtureTypeFilter;
				}

				ContextExecutor.FireEvent( "PatchViewControl.SetFixtureType", new ActionParameter( "value", FixtureTypeFilter.FixtureTypeId ) );
			}

			// We do this semi-asynchronously so WPF doesn't break TextBox rendering under heavy load!
			// Yeah, thanks WPF. This stops the pixels becomes all jumbled up and useless, until it redraws onto the screen!
			base.Dispatcher.BeginInvoke( new VoidHandler( () =>
			{
				Filter();
				UpdateAvailableLines();
			} ), System.Windows.Threading.DispatcherPriority.Render );

			if( ViewMode == PatchViewMode.ExchangeMappingGrid )
			{
				RemoveFunctionsAndConnections();
				ReSyncMappingGrid();
			}
		}

		public ObservableCollection<FixturesOnLineViewModel> AvailableDmxLines
		{
			get { return (ObservableCollection<FixturesOnLineViewModel>)GetValue( PatchView.AvailableDmxLinesProperty ); }
			set { SetValue( PatchView.AvailableDmxLinesProperty, value ); }
		}

		#endregion

		#region Cell Selection

		public static Columns GetDisplayColumn( DependencyObject obj )
		{
			return (Columns)obj.GetValue( DisplayColumnProperty );
		}

		public static void SetDisplayColumn( DependencyObject obj, Columns value )
		{
			obj.SetValue( DisplayColumnProperty, value );
		}

		public bool IsColumnEditable( Columns column )
		{
			switch( column )
			{
			case Columns.UserNumber:
			case Columns.Legend:
			case Columns.DmxAddress:
			case Columns.PanInvert:
			case Columns.TiltInvert:
			case Columns.PanTiltSwapped:
			case Columns.Frozen:
			case Columns.FixtureName:
			case Columns.FixtureMode:
				return true;

			default:
				return false;
			}
		}

		public bool IsColumnButton( Columns column )
		{
			switch( column )
			{
			case Columns.OpenView:
				return true;

			default:
				return false;
			}
		}

		/// <summary>
		/// Same set as IsColumnEditable plus Location, so Location can be sorted but not edited,
		/// and OpenView is neither.
		/// </summary>
		public bool IsColumnSortable( Columns column )
		{
			switch( column )
			{
			case Columns.UserNumber:
			case Columns.Legend:
			case Columns.DmxAddress:
			case Columns.PanInvert:
			case Columns.TiltInvert:
			case Columns.PanTiltSwapped:
			case Columns.Frozen:
			case Columns.FixtureName:
			case Columns.FixtureMode:
			case Columns.Location:
				return true;

			default:
				return false;
			}
		}

		public int SelectedColumn
		{
			get { return (int)GetValue( PatchView.SelectedColumnProperty ); }
			set { SetValue( PatchView.SelectedColumnProperty, value ); }
		}

		/// <summary>
		/// A value of -1 means no column, and it is ignored. Columns are matched by DisplayIndex,
		/// not by their position in the Columns collection, so reordered columns still resolve
		/// correctly.
		/// </summary>
		private static void OnSelectedColumnChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
		{
			if( (int)e.NewValue != -1 )
			{
				PatchView pv = sender as PatchView;
				if( pv != null && pv.DataGrid != null )
				{
					// In row or column selection mode a cell column makes no sense, so the value
					// is forced back to -1. That re-enters this handler, which exits at the -1
					// check.
					if( pv.RowSelectionMode || pv.ColumnSelectionMode )
					{
						pv.SelectedColumn = -1;
						return;
					}

					var col = pv.DataGrid.Columns.FirstOrDefault( col2 => col2.DisplayIndex == (int)e.NewValue );

					if( col != null && col.IsReadOnly == false )
					{
						pv.SetSelection( pv.SelectedItems, true, SelectionSource.ColumnChange, false, false );
						pv.UpdateCurrentCell();
					}
					else
					{
						// When the target column is read-only or missing, the old column is
						// restored only if it is editable. Setting it re-runs this handler with
						// that editable index, which then applies the selection. Otherwise the new
						// index is simply kept.
						var col2 = pv.DataGrid.Columns.FirstOrDefault( col3 => col3.DisplayIndex == (int)e.OldValue );

						if( col2 != null && col2.IsReadOnly == false )
						{
							pv.SelectedColumn = (int)e.OldValue;
						}
					}
				}
			}
		}

		#endregion

		public bool EditError
		{
			get { return (bool)GetValue( PatchView.EditErrorProperty ); }
			set { SetValue( PatchView.EditErrorProperty, value ); }
		}

		public PatchViewMode ViewMode
		{
			get { return (PatchViewMode)GetValue( PatchView.ViewModeProperty ); }
			set { SetValue( PatchView.ViewModeProperty, value ); }
		}

		private static void OnViewModeChanged( DependencyObject sender, DependencyPropertyChangedEventArgs args )
		{
			( (PatchView)sender ).OnViewModeChanged( args );
		}

		private void OnViewModeChanged( DependencyPropertyChangedEventArgs args )
		{
			// Mirrors the mode into the Properties entry only when one already exists. No entry is
			// created.
			if( this.Properties.TryGetValue( nameof( ViewMode ), out var arg ) )
				arg.Value = ViewMode;

			ContextExecutor.FireEvent( "PatchViewControl.RemoveMappingMenus" );

			switch( ViewMode )
			{
			case PatchViewMode.RdmGrid:
			{
				// Cleared before the queued UpdateRdmFixtures runs, so bindings can show a loading
				// state in the meantime.
				this.RdmLoaded = false;
				workQueue.UniqueInvoke( 2, (VoidHandler)UpdateRdmFixtures );
				break;
			}

			case PatchViewMode.PersonalityGrid:
			{
				workQueue.UniqueInvoke( 2, (VoidHandler)RefreshFilter );
				break;
			}

			case PatchViewMode.ExchangeMappingGrid:
				UpdateFixtureTypes();
				RemoveFunctionsAndConnections();
				ReSyncMappingGrid();
				break;

			// Resets behaviour filters to All, then filters at Background priority so the tab
			// switch renders first.
			case PatchViewMode.CurvesGrid:
				ResetFixtureBehaviourFilters();
				SelectedBehaviourFilter = SelectedBehaviourFilter.All;

				// We do this semi-asynchronously so WPF doesn't break TextBox rendering under heavy load!
				// Yeah, thanks WPF. This stops the pixels becomes all jumbled up and useless, until it redraws onto the screen!
				base.Dispatcher.BeginInvoke( new VoidHandler( () =>
				{
					Filter();
				} ), System.Windows.Threading.DispatcherPriority.Background );
				break;
			}

			// ExchangeMappingGrid already called UpdateFixtureTypes in its own case. Every other
			// mode, including ones without a case above, refreshes fixture types and the type
			// selection here.
			if( ViewMode != PatchViewMode.ExchangeMappingGrid )
			{
				UpdateFixtureTypes();
				ReSyncFixtureTypeSelection();
			}
		}

		private void SelectTabExecuted( object sender, ExecutedRoutedEventArgs e )
		{
			// The command parameter must be a PatchViewMode, because the cast throws for anything
			// else.
			ViewMode = (PatchViewMode)e.Parameter;
		}

		#region Toolbar

		protected Popup DmxRangeInfoPopUp { get; set; }

		protected bool IsInfoBarOpen { get; set; }

		public DmxRangeViewModel ContextDmxRange
		{
			get { return (DmxRangeViewModel)GetValue( PatchView.ContextDmxRangeProperty ); }
			set { SetValue( PatchView.ContextDmxRangeProperty, value ); }
		}

		/// <summary>
		/// Pressing over a range opens the info popup. Moving updates it only while it is open, and
		/// releasing always closes it, so the popup follows a drag along the usage bar.
		/// </summary>
		protected override void OnPreviewMouseDown( MouseButtonEventArgs e )
		{
			UpdateContextDmxRange( e );
			base.OnPreviewMouseDown( e );
		}

		protected override void OnPreviewMouseMove( MouseEventArgs e )
		{
			if( IsInfoBarOpen )
			{
				UpdateContextDmxRange( e );
			}
			base.OnPreviewMouseMove( e );
		}

		protected override void OnPreviewMouseUp( MouseButtonEventArgs e )
		{
			IsInfoBarOpen = false;
			UpdateContextDmxRange( null );
			base.OnPreviewMouseUp( e );
		}

		/// <summary>
		/// With a null argument, or a source whose DataContext is not a DmxRangeViewModel, the
		/// popup closes. IsInfoBarOpen is then left as it was, because only mouse-up clears it.
		/// Pointer movement onto the ZoomingBarChart itself changes nothing.
		/// </summary>
		private void UpdateContextDmxRange( MouseEventArgs e )
		{
			if( e != null && e.OriginalSource is FrameworkElement && ( (FrameworkElement)e.OriginalSource ).DataContext is DmxRangeViewModel )
			{
				// Set the current DmxRange into a property
				ContextDmxRange = ( (FrameworkElement)e.OriginalSource ).DataContext as DmxRangeViewModel;

				// and open the Popup
				IsInfoBarOpen = true;

				// Update popup location
				if( this.DmxRangeInfoPopUp != null )
				{
					this.DmxRangeInfoPopUp.PlacementTarget = this;
					Point pos = e.GetPosition( this );
					// A zero-size rectangle at the pointer's X and 12 units above this control's
					// top. With Placement Left, the popup sits just left of that point.
					this.DmxRangeInfoPopUp.PlacementRectangle = new Rect( pos.X, -12, 0, 0 );
					this.DmxRangeInfoPopUp.Placement = PlacementMode.Left;
					this.DmxRangeInfoPopUp.IsOpen = true;
				}
			}
			else if( e != null && e.OriginalSource is Weltezo.General.WpfControlLibrary.ZoomBar.ZoomingBarChart ) // Don't close if the mouse leaves onto the bar control
			{
			}
			else
			{
				if( this.DmxRangeInfoPopUp != null )
				{
					this.DmxRangeInfoPopUp.IsOpen = false;
				}
			}
		}

		protected void OnDmxBarButtonPress( object sender, RoutedEventArgs args )
		{
			// Get the button, and the underlying data context
			var button = (Weltezo.General.WpfControlLibrary.ZoomBar.ZoomBarButton)args.OriginalSource;
			var model = button.DataContext as DmxRangeViewModel;

			if( model != null )
			{
				// A free range clicked during editing leaves the selection untouched and only
				// reports its address. Otherwise the range's fixtures become the selection, with
				// duplicate handles removed by Distinct.
				if( model.Type != DmxRangeType.Free || IsEditing == false )
				{
					SetSelection
					(
						model.Fixtures
							.Cast<Handle>()
							.Distinct(),
						SelectionSource.UsageBar
					);
				}

				if( model.Type == DmxRangeType.Free )
				{
					ContextExecutor.FireEvent( "PatchViewControl.DmxAddressSelected", new ActionParameter( "address", model.StartAddress ) );
				}
			}
		}

		public ObservableCollection<DmxRangeViewModel> CurrentDmxLineUseage
		{
			get { return (ObservableCollection<DmxRangeViewModel>)GetValue( PatchView.CurrentDmxLineUseageProperty ); }
			set { SetValue( PatchView.CurrentDmxLineUseageProperty, value ); }
		}

		private void UpdateCurrentDmxLineUseage( int line )
		{
			try
			{
				if( PatchedFixtures != null && Fixtures != null )
				{
					if( line >= 0 )
					{
						var fixturesOnLine = PatchedFixtures
							.Where( f => f.ParkedModel == false )
							.Where( f => f.DmxAddress != null && f.DmxAddress.Universe == line && f.DmxAddress.Address >= 0 )
							.OrderBy( f => f.DmxAddress.AbsoluteAddress() )
							.ToList();

						CurrentDmxLineUseage.SyncModels
						(
							GetDmxLineRanges( line, fixturesOnLine ),
							( info, model ) =>
							{
								model.Fill( info, Fixtures.Patch );
							}
						);
					}
					else // Get full output
					{
						var fixturesOnLine = PatchedFixtures
							.Where( f => f.ParkedModel == false )
							.Where( f => f.DmxAddress != null && f.DmxAddress.AbsoluteAddress() >= 0 )
							.OrderBy( f => f.DmxAddress.AbsoluteAddress() )
							.ToList();

						CurrentDmxLineUseage.SyncModels
						(
							GetDmxLineRanges( 0, fixturesOnLine ),
							( info, model ) =>
							{
								model.Fill( info, Fixtures.Patch );
							}
						);
					}
				}
				else
				{
					CurrentDmxLineUseage.DisposeAndClear();
				}
			}
			catch( Exception e )
			{
				ExceptionManager.LogException( e );
			}
		}

		private IEnumerable<RangeInfo> GetDmxLineRanges( int line, IEnumerable<FixturePatchViewModel> patchedFixtures )
		{
			RangeInfo returnInfo = new RangeInfo();
			returnInfo.StartAddress = new DmxAssignment( line, 0 );
			returnInfo.RangeLength = 0;
			returnInfo.Fixtures = new List<FixtureHandle>();
			returnInfo.IsLineBreak = false;

			int currentAddress = returnInfo.StartAddress.AbsoluteAddress();
			foreach( var model in patchedFixtures )
			{
				if( model.Handle is FixtureHandle handle )
				{
					var info = model.Fixture;

					// Cell models, models without a FixtureHandle and models without fixture info
					// are skipped and occupy no space.
					if( info != null && info.FixtureInfo != null && model.IsCell == false )
					{
						// && binds tighter than ||, so type-mode and universe are compared only
						// when the chunk already holds fixtures. The first fixture at the expected
						// address always joins.
						if( model.DmxAddress.AbsoluteAddress() == currentAddress && ( returnInfo.Fixtures.Count == 0 || model.Fixture.GetFixtureTypeModeString == returnInfo.Fixtures[ 0 ].Info.GetFixtureTypeModeString && model.DmxAddress.Universe == returnInfo.StartAddress.Universe ) ) // Building a contiguous chunk?
						{
							returnInfo.Fixtures.Add( handle );
							// An extra dimmer takes one channel. Any other fixture takes its full
							// ChannelCount.
							currentAddress += model.IsExtraDimmer ? 1 : info.ChannelCount;
						}
						else // End Current Chunk
						{
							returnInfo.RangeLength = currentAddress - returnInfo.StartAddress.AbsoluteAddress();

							// A zero-length chunk, such as the empty one before a fixture at the
							// start address, is not yielded.
							if( returnInfo.RangeLength > 0 )
								yield return returnInfo;

							// Do we need to expand to a full DMX Address ?
							if( model.DmxAddress.AbsoluteAddress() != currentAddress )
							{
								returnInfo.Fixtures = new List<FixtureHandle>();
								returnInfo.StartAddress = new DmxAssignment( currentAddress );

								// Needs to fill empty universes?
								while( returnInfo.StartAddress.Universe < model.DmxAddress.Universe )
								{
									currentAddress = ( returnInfo.StartAddress.Universe + 1 ) << 9;
									returnInfo.RangeLength = currentAddress - returnInfo.StartAddress.AbsoluteAddress();
									yield return returnInfo;
									yield return RangeInfo.GetLineBreak( currentAddress );

									returnInfo.Fixtures = new List<FixtureHandle>();
									returnInfo.StartAddress = new DmxAssignment( currentAddress );
								}

								if( model.DmxAddress.AbsoluteAddress() != currentAddress ) // Still not in the correct place?
								{
									currentAddress = model.DmxAddress.AbsoluteAddress();
									returnInfo.RangeLength = currentAddress - returnInfo.StartAddress.AbsoluteAddress();
									yield return returnInfo;
								}
							}
							else if( model.DmxAddress.Universe != returnInfo.StartAddress.Universe )
							{
								yield return RangeInfo.GetLineBreak( currentAddress );
							}

							// New Chunk
							returnInfo.StartAddress = new DmxAssignment( currentAddress );
							returnInfo.RangeLength = 0;
							returnInfo.Fixtures = new List<FixtureHandle>();
							returnInfo.Fixtures.Add( handle );
							// Uses the fixture's own address rather than the running total, which
							// equal each other at this point.
							currentAddress = ( model.IsExtraDimmer ? 1 : info.ChannelCount ) + model.DmxAddress.AbsoluteAddress();
						}
					}
				}
			}

			if( returnInfo.Fixtures.Count > 0 )
			{
				returnInfo.RangeLength = currentAddress - returnInfo.StartAddress.AbsoluteAddress();
				yield return returnInfo;
			}

			// Finish off to the end of the current universe
			if( currentAddress % 512 != 0 || returnInfo.Fixtures.Count == 0 )
			{
				returnInfo.Fixtures = new List<FixtureHandle>();
				returnInfo.StartAddress = new DmxAssignment( currentAddress );
				currentAddress = ( returnInfo.StartAddress.Universe + 1 ) << 9;
				returnInfo.RangeLength = currentAddress - returnInfo.StartAddress.AbsoluteAddress();
				yield return returnInfo;
			}
		}

		#endregion

		#region Search

		/// <summary>
		/// A null personality passes. Make is compared case-insensitively in the current culture,
		/// and model is compared case-sensitively. Every search regex must match at least one of
		/// manufacturer, model or mode: the words are ANDed and the fields ORed.
		/// </summary>
		private bool Filter( AcwFixturePersonalityInformation value )
		{
			if( value != null )
			{
				if( string.IsNullOrEmpty( FixedMake ) == false && string.Equals( FixedMake, value.Manufacturer, StringComparison.CurrentCultureIgnoreCase ) == false )
					return false;

				if( string.IsNullOrEmpty( FixedModel ) == false && string.Equals( FixedModel, value.Model ) == false )
					return false;

				if( string.IsNullOrEmpty( FilterText ) == false )
				{
					foreach( var regex in LiveSearchFilters )
					{
						if( regex.IsMatch( value.Manufacturer ) == false && regex.IsMatch( value.Model ) == false && regex.IsMatch( value.Mode ) == false )
							return false;
					}
				}
			}

			return true;
		}

		public string FilterText
		{
			get { return (string)GetValue( PatchView.FilterTextProperty ); }
			set { SetValue( PatchView.FilterTextProperty, value ); }
		}

		public static void FilterChanged( object sender, DependencyPropertyChangedEventArgs args )
		{
			( (PatchView)sender ).RefreshFilter();
		}

		public bool IsFilterEditing
		{
			get { return (bool)GetValue( PatchView.IsFilterEditingProperty ); }
			set { SetValue( PatchView.IsFilterEditingProperty, value ); }
		}

		public bool PersonalitiesLoaded
		{
			get { return (bool)GetValue( PatchView.PersonalitiesLoadedProperty ); }
			set { SetValue( PatchView.PersonalitiesLoadedProperty, value ); }
		}

		public bool RdmLoaded
		{
			get { return (bool)GetValue( PatchView.RdmLoadedProperty ); }
			set { SetValue( PatchView.RdmLoadedProperty, value ); }
		}

		/// <summary>
		/// If no personality list exists yet, it returns without touching PersonalitiesLoaded.
		/// Called off the UI thread, it re-posts itself to the dispatcher. The selection is cleared
		/// before the list is resynced, and hidden personalities are never listed.
		/// </summary>
		private void RefreshFilter()
		{
			try
			{
				var allPersonalities = this.Fixtures?.AllFixturePersonalities;

				if( allPersonalities == null )
					return;

				if( base.Dispatcher.CheckAccess() )
				{
					ClearPersonalitySelection();

					LiveSearchFilters.Clear();
					var split = FilterText.Split( ' ' );

					foreach( var part in split )
					{
						var trim = part.Trim();

						// Runs of spaces produce empty parts, which are skipped so they add no
						// match-all regex.
						if( string.IsNullOrEmpty( trim ) == false )
						{
							// Each word must start at a word boundary or at a letter-to-digit
							// change. So "300" matches "MAC300", but "AC" does not match inside
							// "MAC". Escaping makes the word literal.
							LiveSearchFilters.Add( new Regex( @"(\b|((?<=[a-zA-Z])(?=[0-9])))" + Regex.Escape( part.Trim() ), RegexOptions.IgnoreCase | RegexOptions.Compiled ) );
						}
					}

					this.FixturePersonalityTypes.SyncModels
					(
						allPersonalities.Where( t => Filter( t ) && t.Hidden == false ),
						( info, model ) =>
						{
							model.Info = info;
						}
					);

					this.PersonalitiesLoaded = true;
				}
				else
				{
					base.Dispatcher.BeginInvoke( (VoidHandler)RefreshFilter );
				}
			}
			catch( Exception e )
			{
				ExceptionManager.LogException( e );
			}
		}

		#endregion

		protected void OnButtonClick( object sender, RoutedEventArgs args )
		{
			var button = args.OriginalSource as Button;

			// Only the button with this exact Name raises the event. Other clicks bubbling here
			// are ignored.
			if( button != null && button.Name == "PersonalityFilterButton" )
			{
				ContextExecutor.FireEvent( "PatchViewControl.FilterSelected" );
			}
		}

		protected void OnButtonDown( object sender, RoutedEventArgs args )
		{
			// The button is found by walking up the visual tree from the original source, so
			// presses on its inner content still count. The button's DataContext must be an
			// RdmFixtureViewModel.
			var button = ( (DependencyObject)args.OriginalSource ).FindVisualParent<Button>();

			if( button != null && button.Name == "IdentifyRdmButton" )
			{
				ContextExecutor.FireEvent( "PatchViewControl.RdmIdentifySelected", new ActionParameter( "rdmId", ( (RdmFixtureViewModel)button.DataContext ).TitanId ), new ActionParameter( "enable", true ) );
			}
		}

		protected void OnButtonUp( object sender, RoutedEventArgs args )
		{
			var button = ( (DependencyObject)args.OriginalSource ).FindVisualParent<Button>();

			if( button != null && button.Name == "IdentifyRdmButton" )
			{
				// Paired with OnButtonDown, so identify stays on only while the button is held.
				ContextExecutor.FireEvent( "PatchViewControl.RdmIdentifySelected", new ActionParameter( "rdmId", ( (RdmFixtureViewModel)button.DataContext ).TitanId ), new ActionParameter( "enable", false ) );
			}
		}

		#region fixture types filter
		public ObservableCollection<FixturePersonalityTypeViewModel> FixturePersonalityTypes
		{
			get { return (ObservableCollection<FixturePersonalityTypeViewModel>)GetValue( PatchView.FixturePersonalityTypesProperty ); }
			set { SetValue( PatchView.FixturePersonalityTypesProperty, value ); }
		}

		#endregion

		protected void OnDataGridMouseLeftButtonUp( object sender, RoutedEventArgs args )
		{
			// Re-enables mapping edits on every left-button release over the grid.
			this.allowMappingEdit = true;
		}
	}
}
