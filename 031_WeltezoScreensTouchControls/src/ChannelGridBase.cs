/*
 * Builds a WPF DataGrid of fixture rows whose extra columns, one per representative control, are
 * generated and reused at run time, and turns mouse presses on row headers, cells and column
 * headers into selection calls for derived classes. Configuration arrives through the Properties
 * dictionary in OnPropertiesChanged, which sets controllers, filters and display options. Changes
 * that alter the content call FillAsync, and changes that only alter presentation call
 * OnControlsViewChanged. A fill runs on a work queue and is marshalled to the dispatcher:
 * PrepareFixturesForDisplay supplies representative controls, FillColumnHeaders turns them into
 * header models, and FillColumns maps those models onto grid columns after the template's fixed
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.Controls.ChannelGrid;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls
{
	[TemplatePart(Name = "PART_Grid", Type = typeof(DataGrid))]
	public abstract class ChannelGridBase : SkinableScreenControl
	{
		/// <summary>
		/// Default for SelectedAttributeFilter; FillFixtures skips attribute filtering entirely
		/// when the filter equals this value.
		/// </summary>
		private const AcwRecordMask AllAttributeGroups = (AcwRecordMask)511;
		/// <summary>
		/// Bit cleared from both groups in ColumnOrderByGroupThenId before they are compared, so it
		/// never affects column order.
		/// </summary>
		private const AcwRecordMask FixtureGroupFlag = (AcwRecordMask)256;

		#region Dependency Properties

		public static readonly DependencyProperty FixtureTypeFiltersVisibilityProperty = DependencyProperty.Register(
			"FixtureTypeFiltersVisibility",
			typeof(bool),
			typeof(ChannelGridBase),
			new UIPropertyMetadata(false)
			);

		public static readonly DependencyProperty SelectedFixtureTypeIdProperty = DependencyProperty.Register(
			"SelectedFixtureTypeId",
			typeof(int),
			typeof(ChannelGridBase),
			new UIPropertyMetadata(0, OnSelectedFixtureTypeIdChanged)
			);

		public static readonly DependencyProperty AttributeFiltersVisibilityProperty = DependencyProperty.Register(
			"AttributeFiltersVisibility",
			typeof(bool),
			typeof(ChannelGridBase),
			new UIPropertyMetadata(false)
			);

		/// <summary>
		/// Registered under the name "SelectedAttributeFilter", which matches its CLR accessor
		/// rather than the field name.
		/// </summary>
		public static readonly DependencyProperty SelectedAttributeProperty = DependencyProperty.Register(
			"SelectedAttributeFilter",
			typeof(AcwRecordMask),
			typeof(ChannelGridBase),
			new UIPropertyMetadata(AllAttributeGroups, OnSelectedAttributeFilterChanged)
			);

		public static readonly DependencyProperty CellTemplateProperty = DependencyProperty.Register(
			"CellTemplate",
			typeof(DataTemplate),
			typeof(ChannelGridBase),
			new UIPropertyMetadata(null)
			);

		public static readonly DependencyProperty FixtureViewModelsProperty = DependencyProperty.Register(
			"FixtureViewModels",
			typeof(FixtureViewModelCollection<FixtureViewModelBase>),
			typeof(ChannelGridBase),
			new UIPropertyMetadata(null)
			);
		
		#endregion

		#region Fields

		protected Weltezo.Menus.Providers.ActionProvider actionProvider = new Weltezo.Menus.Providers.ActionProvider();
		protected List<RadioButton> referenceAttributeFilterButtons;

		/// <summary>
		/// Row index where a drag from a row header began; -1 means no such drag, which makes
		/// OnMouseMove skip preview selection.
		/// </summary>
		protected int selectionRowStartIndex = -1;
		/// <summary>
		/// Set to false by a press on a row header and to true by a press on a cell.
		/// </summary>
		protected bool controlsRemoving = true;

		private DataGrid gridMainReference;

		private AcwRecordMask selectedAttributeGroup;

		private FixtureController fixtures;
		private PlaybackController playbacks;
		private PaletteController palettes;
		private PixelMapController pixelMapEffects;

		protected int CueId;

		private ControlDisplayStyles displayOption = ControlDisplayStyles.Levels;

		private bool viewPalettes;
		private bool timeCodeDisplayMode;
		private bool delayTimeActive;

		private NumberStyleOptions numberStyle = NumberStyleOptions.Dynamic;
		private ColumnsSize columnSizeMode = ColumnsSize.Normal;
		private string wheelPageStride;
		private string wheelAllocation;

		/// <summary>
		/// Width multiplier for each ColumnsSize value, filled by CreateColumnSizeModeFactors and
		/// read by CalculateColumnWidth.
		/// </summary>
		private Dictionary<ColumnsSize, double> columnSizeModeFactors;

		private InvokeQueue channelGridWorkQueue = new InvokeQueue();

		/// <summary>
		/// Rebuilt from scratch by each PrepareEffectFixtureControls call; it maps each key to the
		/// union of int values from every effect passed in.
		/// </summary>
		protected Dictionary<int, HashSet<int>> PreparedEffectFixtureControls;

		#endregion

		#region Constructor

		public ChannelGridBase()
		{
			ColumnViewModels = new List<ChannelGridColumnHeaderViewModel>();
			// The collection receives CreateAndFillFixtureViewModel as its factory, so new fixture
			// models depend on Fixtures being set by then.
			FixtureViewModels = new FixtureViewModelCollection<FixtureViewModelBase>(CreateAndFillFixtureViewModel);

			// Stored once and reused by FillAsync and InvokeFill.
			FillDelegate = InvokeFill;
			ColumnOrder = ColumnOrderByGroupThenId;

			CreateColumnSizeModeFactors();
		}

		/// <summary>
		/// Runs on the UI thread, re-posting itself through BeginInvoke when called from another
		/// thread. Setters that call FillAsync while the cache counter is raised only set willFill,
		/// so a whole batch of properties produces a single fill from EndFillCache. The finally
		/// block keeps the counter balanced if a cast throws.
		/// </summary>
		protected override void OnPropertiesChanged()
		{
			if (Dispatcher.CheckAccess())
			{
				BeginFillCache();
				try
				{
					base.OnPropertiesChanged();

					if (Properties != null)
					{
						if (Properties.ContainsKey("IconController"))
							IconController = Properties["IconController"].Value as IconController;

						if (Properties.ContainsKey("Fixtures"))
							Fixtures = Properties["Fixtures"].Value as FixtureController;

						if (Properties.ContainsKey("PlaybackController"))
							Playbacks = Properties["PlaybackController"].Value as PlaybackController;

						if (Properties.ContainsKey("PalettesController"))
							Palettes = Properties["PalettesController"].Value as PaletteController;

						if (Properties.ContainsKey("ShapesController"))
							Shapes = Properties["ShapesController"].Value as ShapeController;

						if (Properties.ContainsKey("PixelMapController"))
							PixelMapEffects = Properties["PixelMapController"].Value as PixelMapController;

						if (Properties.ContainsKey("WheelPageStride"))
							WheelPageStride = Properties["WheelPageStride"].Value as string;

						if (Properties.ContainsKey("WheelAllocation"))
							WheelAllocation = Properties["WheelAllocation"].Value as string;

						if (Properties.ContainsKey("ColumnsSize"))
							ColumnsSizeMode = (ColumnsSize)Properties["ColumnsSize"].Value;

						if (Properties.ContainsKey("SelectedFixtureTypeFilter"))
							SelectedFixtureTypeId = (int)Properties["SelectedFixtureTypeFilter"].Value;

						// Read after SelectedFixtureTypeFilter, so hiding the filter overrides any
						// stored id with 0.
						if (Properties.ContainsKey("ShowSelectedFixtureTypeFilter"))
						{
							FixtureTypeFiltersVisibility = (bool)Properties["ShowSelectedFixtureTypeFilter"].Value;

							if (!FixtureTypeFiltersVisibility)
								SelectedFixtureTypeId = 0;
						}

						if (Properties.ContainsKey("SelectedAttributeFilter"))
							SelectedAttributeFilter = (AcwRecordMask)Properties["SelectedAttributeFilter"].Value;

						// Like the fixture-type pair above, hiding the attribute filter resets it
						// to AllAttributeGroups after the stored value was applied.
						if (Properties.ContainsKey("ShowSelectedAttributeFilter"))
						{
							AttributeFiltersVisibility = (bool)Properties["ShowSelectedAttributeFilter"].Value;

							if (!AttributeFiltersVisibility)
								SelectedAttributeFilter = AllAttributeGroups;
						}

						ActionParameter displayParameter = null;

						// The `is` check ignores a value of another type; the other entries are
						// cast directly and throw on a mismatched type.
						if (Properties.TryGetValue("DisplayOption", out displayParameter))
						{
							if (displayParameter.Value is ControlDisplayStyles)
								DisplayOption = (ControlDisplayStyles)displayParameter.Value;
						}

						if (Properties.ContainsKey("ActiveTime"))
							DelayTimeActive = (ControlTimes)Properties["ActiveTime"].Value == ControlTimes.Delay;

						if (Properties.ContainsKey("CurrentAttributeGroup"))
							SelectedAttributeGroup = (AcwRecordMask)Properties["CurrentAttributeGroup"].Value;

						if (Properties.ContainsKey("NumberStyle"))
							NumberStyle = (NumberStyleOptions)Properties["NumberStyle"].Value;

						if (Properties.ContainsKey("TimeCodeDisplayMode"))
							TimeCodeDisplayMode = (bool)Properties["TimeCodeDisplayMode"].Value;
					}
				}
				finally
				{
					EndFillCache();
				}
			}
			else
				Dispatcher.BeginInvoke(new VoidHandler(OnPropertiesChanged));
		}

		#endregion

		#region Dependency Property accessors

		public bool FixtureTypeFiltersVisibility
		{
			get { return (bool)GetValue(FixtureTypeFiltersVisibilityProperty); }
			set { SetValue(FixtureTypeFiltersVisibilityProperty, value); }
		}

		public int SelectedFixtureTypeId
		{
			get { return (int)GetValue(SelectedFixtureTypeIdProperty); }
			set { SetValue(SelectedFixtureTypeIdProperty, value); }
		}

		public bool AttributeFiltersVisibility
		{
			get { return (bool)GetValue(AttributeFiltersVisibilityProperty); }
			set { SetValue(AttributeFiltersVisibilityProperty, value); }
		}

		public AcwRecordMask SelectedAttributeFilter
		{
			get { return (AcwRecordMask)GetValue(SelectedAttributeProperty); }
			set { SetValue(SelectedAttributeProperty, value); }
		}

		#endregion

		#region Accessors

		/// <summary>
		/// The setter disposes the current provider before storing the new one; Dispose sets null
		/// to release it.
		/// </summary>
		protected ActionProvider Provider
		{
			get => actionProvider;
			set
			{
				if (actionProvider != null)
					actionProvider.Dispose();
				actionProvider = value;
			}
		}

		/// <summary>
		/// Moves the Sorting handler from the old grid to the new one. FixedColumnCount is taken
		/// from the columns the grid holds at assignment, so generated columns must be added only
		/// afterwards.
		/// </summary>
		public DataGrid Grid
		{
			get => gridMainReference;
			set
			{
				if (gridMainReference != value)
				{
					if (gridMainReference != null)
						gridMainReference.Sorting -= Grid_Sorting;
					gridMainReference = value;
					if (gridMainReference != null)
					{
						FixedColumnCount = gridMainReference.Columns.Count;
						gridMainReference.Sorting += Grid_Sorting;
					}
				}
			}
		}

		/// <summary>
		/// A failure while finding the template part is logged rather than rethrown, leaving Grid
		/// unchanged or null.
		/// </summary>
		public override void OnApplyTemplate()
		{
			try
			{
				base.OnApplyTemplate();
				Grid = Template.FindName("PART_Grid", this) as DataGrid;
			}
			catch (Exception ex)
			{
				Weltezo.General.ExceptionHandling.ExceptionManager.LogException(ex, TraceEventType.Error);
			}
		}

		public int FixedColumnCount { get; set; }

		/// <summary>
		/// Only stores the value; assigning it triggers no fill or scroll.
		/// </summary>
		public AcwRecordMask SelectedAttributeGroup
		{
			get { return selectedAttributeGroup; }
			set
			{
				if (selectedAttributeGroup != value)
				{
					selectedAttributeGroup = value;
				}
			}
		}

		/// <summary>
		/// Scrolls to the first and then to the last visible column of the group. The second call
		/// ensures the bank's end is shown; the start stays in view only if the whole bank fits.
		/// </summary>
		private void ScrollAttributeBankIntoView(AcwRecordMask group)
		{
			if (Grid != null)
			{
				IEnumerable<DataGridColumn> columns = Grid.Columns.Where(c => c.Visibility == Visibility.Visible && c.Header is ChannelGridColumnHeaderViewModel && ((ChannelGridColumnHeaderViewModel)c.Header).AttributeGroup == group);

				if (columns.Count() > 0)
				{
					Grid.ScrollIntoView(null, columns.First());
					Grid.ScrollIntoView(null, columns.Last());
				}
			}
		}

		public virtual FixtureController Fixtures
		{
			get { return fixtures; }
			set
			{
				if (fixtures != value)
				{
					fixtures = value;
				}
			}
		}

		/// <summary>
		/// This setter and the Palettes and PixelMapEffects setters each pass all three current
		/// controllers to the static ControlViewModelBase.SetControllers, so every change reports
		/// the full current set.
		/// </summary>
		public PlaybackController Playbacks
		{
			get { return playbacks; }
			set
			{
				if (playbacks != value)
				{
					playbacks = value;
					ControlViewModelBase.SetControllers(playbacks, Palettes, PixelMapEffects);
				}
			}
		}

		public PaletteController Palettes
		{
			get { return palettes; }
			set
			{
				if (value != palettes)
				{
					palettes = value;
					ControlViewModelBase.SetControllers(Playbacks, Palettes, PixelMapEffects);
				}
			}
		}

		public ShapeController Shapes { get; set; }

		public PixelMapController PixelMapEffects
		{
			get { return pixelMapEffects; }
			set
			{
				if (value != pixelMapEffects)
				{
					pixelMapEffects = value;
					ControlViewModelBase.SetControllers(Playbacks, Palettes, PixelMapEffects);
				}
			}
		}

		public IconController IconController { get; set; }

		/// <summary>
		/// Changes only the display options of existing models; widths that depend on this style
		/// are recalculated on the next FillColumns.
		/// </summary>
		public ControlDisplayStyles DisplayOption
		{
			get { return displayOption; }
			set
			{
				if (displayOption != value)
				{
					displayOption = value;
					OnControlsViewChanged();
				}
			}
		}

		/// <summary>
		/// Also refills, since CalculateColumnWidth doubles the column width while palettes are
		/// shown.
		/// </summary>
		public bool ViewPalettes
		{
			get { return viewPalettes; }
			set
			{
				if (viewPalettes != value)
				{
					viewPalettes = value;
					OnControlsViewChanged();
					FillAsync();
				}
			}
		}

		public NumberStyleOptions NumberStyle
		{
			get { return numberStyle; }
			set
			{
				if (numberStyle != value)
				{
					numberStyle = value;
					OnControlsViewChanged();
					FillAsync();
				}
			}
		}

		public bool TimeCodeDisplayMode
		{
			get { return timeCodeDisplayMode; }
			set
			{
				if (timeCodeDisplayMode != value)
				{
					timeCodeDisplayMode = value;
					OnControlsViewChanged();
				}
			}
		}

		public bool DelayTimeActive
		{
			get { return delayTimeActive; }
			set
			{
				if (delayTimeActive != value)
				{
					delayTimeActive = value;
					OnDelayTimeActiveChanged();
				}
			}
		}

		protected virtual void OnDelayTimeActiveChanged()
		{
			OnControlsViewChanged();
		}

		public string WheelPageStride
		{
			get { return wheelPageStride; }
			set { wheelPageStride = value; }
		}

		public string WheelAllocation
		{
			get { return wheelAllocation; }
			set { wheelAllocation = value; }
		}

		/// <summary>
		/// Worked width at BaseColumnWidth 54 and offset 25: Normal gives 54 × 1 + 25 = 79, and
		/// Large with the Source style gives 54 × 2 × 2 + 25 = 241.
		/// </summary>
		private void CreateColumnSizeModeFactors()
		{
			columnSizeModeFactors = new Dictionary<ColumnsSize, double>();
			columnSizeModeFactors[ColumnsSize.Tiny] = 0.2;
			columnSizeModeFactors[ColumnsSize.Small] = 0.5;
			columnSizeModeFactors[ColumnsSize.Normal] = 1.0;
			columnSizeModeFactors[ColumnsSize.Large] = 2.0;
			columnSizeModeFactors[ColumnsSize.Huge] = 3;
		}

		public ColumnsSize ColumnsSizeMode
		{
			get { return columnSizeMode; }
			set
			{
				if (columnSizeMode != value)
				{
					columnSizeMode = value;
					// Queued under key 2, separate from the key 1 that FillAsync uses for fills.
					WorkQueue.UniqueInvoke(2, new VoidHandler(SetColumnsWidth));
				}
			}
		}

		/// <summary>
		/// Expects Grid to be set. It skips the template's fixed columns and hidden spare columns,
		/// and gives every visible generated column the same width.
		/// </summary>
		private void SetColumnsWidth()
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new VoidHandler(SetColumnsWidth));
				return;
			}

			foreach (var column in Grid.Columns.Skip(FixedColumnCount))
			{
				if (column.Visibility == Visibility.Visible)
				{
					column.Width = CalculateColumnWidth();
				}
			}
		}

		/// <summary>
		/// A negative id is ignored; 0 is the value OnPropertiesChanged restores when the filter is
		/// hidden.
		/// </summary>
		protected void SetFixtureTypeFilterExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			int fixtureTypeId = (int)e.Parameter;
			if (fixtureTypeId >= 0)
				SelectedFixtureTypeId = fixtureTypeId;
		}

		/// <summary>
		/// Parses the parameter's string form case-sensitively, so an enum name, a comma-separated
		/// list of names or a number is accepted; anything unparseable leaves the filter unchanged.
		/// </summary>
		protected void SetAttributeFilterExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			AcwRecordMask mask = 0;

			if (Enum.TryParse<AcwRecordMask>(e.Parameter.ToString(), false, out mask))
				SelectedAttributeFilter = mask;
		}

		private static void OnSelectedFixtureTypeIdChanged(object sender, DependencyPropertyChangedEventArgs args)
		{
			(sender as ChannelGridBase).OnSelectedFixtureTypeIdChanged(args);
		}

		/// <summary>
		/// Writes the new id back into Properties so it is kept with the control's settings, then
		/// requests a refill.
		/// </summary>
		protected virtual void OnSelectedFixtureTypeIdChanged(DependencyPropertyChangedEventArgs args)
		{
			Properties["SelectedFixtureTypeFilter"].Value = SelectedFixtureTypeId;
			FillAsync();
		}

		private static void OnSelectedAttributeFilterChanged(object sender, DependencyPropertyChangedEventArgs args)
		{
			(sender as ChannelGridBase).OnSelectedAttributeFilterChanged(args);
		}

		protected virtual void OnSelectedAttributeFilterChanged(DependencyPropertyChangedEventArgs args)
		{
			Properties["SelectedAttributeFilter"].Value = SelectedAttributeFilter;
			FillAsync();
		}

		/// <summary>
		/// Walks up the visual tree from the clicked element, stopping at the DataGrid or at the
		/// first row header, cell or column header. Along the way it keeps the innermost Border,
		/// whose name marks the second half of a dual cell.
		/// </summary>
		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			DependencyObject DependencyObjectVar = e.OriginalSource as DependencyObject;

			DataGridRowHeader rowHeader = null;
			DataGridCell cell = null;
			DataGridColumnHeader columnHeader = null;
			Border hotzoneBorder = null;

			while (DependencyObjectVar != null && !(DependencyObjectVar is DataGrid))
			{
				// Dual fixture detection
				if (hotzoneBorder == null && DependencyObjectVar is Border)
					hotzoneBorder = (Border)DependencyObjectVar;

				if (DependencyObjectVar is DataGridRowHeader)
				{
					rowHeader = (DataGridRowHeader)DependencyObjectVar;
					break;
				}
				else if (DependencyObjectVar is DataGridCell)
				{
					cell = (DataGridCell)DependencyObjectVar;
					break;
				}
				else if (DependencyObjectVar is DataGridColumnHeader)
				{
					columnHeader = (DataGridColumnHeader)DependencyObjectVar;
					break;
				}

				DependencyObjectVar = VisualTreeHelper.GetParent(DependencyObjectVar);
			}

			int subCellIndex = 0;

			if (hotzoneBorder != null && hotzoneBorder.Name == "DualCell2")
			{
				subCellIndex = 1;
			}

			// A row-header press starts a range drag for OnMouseMove and is marked handled so the
			// DataGrid does not apply its own row selection.
			if (rowHeader != null)
			{
				controlsRemoving = false;
				DataGridRow targetRow = rowHeader.TemplatedParent as DataGridRow;
				selectionRowStartIndex = targetRow.GetIndex();
				e.Handled = true;
			}

			if (cell != null)
			{
				controlsRemoving = true;
			}

			// A press right of the header's midpoint selects sub-cell 1: on an 80-wide header, X =
			// 50 is past 40. Every row's cell in that column is then selected.
			if (columnHeader != null)
			{
				Point hitPoint = e.GetPosition(columnHeader);

				if (hitPoint.X > columnHeader.ActualWidth / 2)
				{
					subCellIndex = 1;
				}

				Grid.SelectedCells.Clear();
				DataGridColumn column = columnHeader.Column;

				foreach (object item in Grid.Items)
				{
					Grid.SelectedCells.Add(new DataGridCellInfo(item, column));
				}
			}

			// Presses inside the ScrollBar found breadth-first are skipped, since their common
			// ancestor with that scrollbar is the scrollbar itself. A column-header press reaches
			// OnCellSelection with null row and cell.
			if (e.OriginalSource is UIElement element && !(VisualTreeHelperExtended.GetVisualChildBreadthFirst<ScrollBar>(this).FindCommonVisualAncestor(element) is ScrollBar))
				OnCellSelection(rowHeader, cell, subCellIndex);
		}

		protected virtual void OnCellSelection(DataGridRowHeader row, DataGridCell cell, int subCellIndex)
		{
		}

		/// <summary>
		/// Orders the bounds so startRow ≤ endRow, for example 7 and 3 become 3 and 7; this base
		/// version does nothing further with them.
		/// </summary>
		protected virtual void SelectFixtures(int startRow, int endRow)
		{
			if (endRow < startRow)
			{
				int t = endRow;
				endRow = startRow;
				startRow = t;
			}
		}

		/// <summary>
		/// While the left button is still down after a row-header press, the preview range is
		/// redrawn from the start row to the row under the pointer. Moving off any row header
		/// clears the preview.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (selectionRowStartIndex > -1 && e.LeftButton == MouseButtonState.Pressed && e.OriginalSource is UIElement)
			{
				DataGridRowHeader rowHeader = VisualTreeHelperExtended.FindVisualParent<DataGridRowHeader>(e.OriginalSource as UIElement);

				if (rowHeader != null)
				{
					DataGridRow targetRow = rowHeader.TemplatedParent as DataGridRow;
					if (targetRow != null)
					{
						ClearPreviewSelection();
						PreviewSelect(selectionRowStartIndex, targetRow.GetIndex());
					}
				}
				else
				{
					ClearPreviewSelection();
				}
			}

			base.OnMouseMove(e);
		}

		/// <summary>
		/// Casts every grid item to FixtureViewModelBase, so the grid's items must all be fixture
		/// models.
		/// </summary>
		protected virtual void ClearPreviewSelection()
		{
			foreach (FixtureViewModelBase model in Grid.Items)
			{
				model.IsPreviewSelected = false;
			}
		}

		/// <summary>
		/// The range is inclusive and order-free: start 5 and end 2 mark rows 2 to 5. Indexes at or
		/// past the item count are skipped.
		/// </summary>
		private void PreviewSelect(int start, int end)
		{
			if (start > end)
			{
				int temp = start;
				start = end;
				end = temp;
			}

			for (int i = start; i <= end; i++)
			{
				if (i < Grid.Items.Count)
				{
					((FixtureViewModelBase)Grid.Items[i]).IsPreviewSelected = true;
				}
			}
		}

		protected virtual void OnControlsViewChanged()
		{
			UpdateControlDisplay();
		}

		/// <summary>
		/// Requires PixelMapEffects to be set. Values repeated across effects collapse in the
		/// HashSet, so each key ends up with the union of its values.
		/// </summary>
		protected void PrepareEffectFixtureControls(IEnumerable<int> effects)
		{
			PreparedEffectFixtureControls = new Dictionary<int, HashSet<int>>();

			foreach (var effect in effects)
			{
				foreach (var fixtureToControl in PixelMapEffects.GetEffectFixtureControls(effect))
				{
					if (!PreparedEffectFixtureControls.TryGetValue(fixtureToControl.Key, out HashSet<int> preparedControls))
					{
						preparedControls = new HashSet<int>();
						PreparedEffectFixtureControls[fixtureToControl.Key] = preparedControls;
					}

					foreach (var control in fixtureToControl.Value)
						preparedControls.Add(control);
				}
			}
		}

		/// <summary>
		/// Only updates existing header and cached fixture models. GetDisplayOptions builds a new
		/// options object for each fixture.
		/// </summary>
		private void UpdateControlDisplay()
		{
			foreach (ChannelGridColumnHeaderViewModel model in ColumnViewModels)
			{
				model.DisplayOption = DisplayOption;
			}

			foreach (FixtureViewModelBase fixtureModel in FixtureViewModels.CachedItems)
			{
				fixtureModel.SetControlDisplayOptions(GetDisplayOptions());
			}
		}
		#endregion

		#region Protected

		protected List<ChannelGridColumnHeaderViewModel> ColumnViewModels { get; set; }

		protected InvokeQueue WorkQueue
		{
			get { return channelGridWorkQueue; }
			set { channelGridWorkQueue = value; }
		}

		protected Comparison<IControlStateInfo> ColumnOrder { get; set; }

		/// <summary>
		/// Calls nest: only when the count returns to zero does EndFillCache run the one fill that
		/// FillAsync deferred through willFill.
		/// </summary>
		protected void BeginFillCache()
		{
			System.Threading.Interlocked.Increment(ref cachingFill);
		}

		protected void EndFillCache()
		{
			System.Threading.Interlocked.Decrement(ref cachingFill);

			if (cachingFill == 0 && willFill)
			{
				willFill = false;
				FillAsync();
			}
		}

		/// <summary>
		/// While a batch is open, the request is only recorded; otherwise the fill is queued under
		/// key 1.
		/// </summary>
		protected void FillAsync()
		{
			if (cachingFill > 0)
			{
				willFill = true;
				return;
			}

			WorkQueue.UniqueInvoke(1, FillDelegate);
		}

		/// <summary>
		/// Off the UI thread, the fill runs synchronously through Dispatcher.Invoke, and the worker
		/// thread then pauses 200 ms before taking further queued work.
		/// </summary>
		private void InvokeFill()
		{
			if (Dispatcher.CheckAccess())
			{
				Fill();
			}
			else
			{
				Dispatcher.Invoke(FillDelegate);
				System.Threading.Thread.Sleep(200);
			}
		}

		/// <summary>
		/// Headers are built before columns because FillColumns reads the ColumnViewModels that
		/// FillFixtures produces.
		/// </summary>
		protected virtual void Fill()
		{
			if (FixtureViewModels != null)
			{
				FillFixtures();
				FillColumns();
			}
		}

		VoidHandler FillDelegate;

		/// <summary>
		/// With an attribute filter set, a control is kept only if every bit of its group is in the
		/// filter; a group of 0 always passes HasFlag.
		/// </summary>
		private void FillFixtures()
		{
			var representativeControlStates = PrepareFixturesForDisplay();

			if (SelectedAttributeFilter != AllAttributeGroups)
			{
				representativeControlStates = representativeControlStates.Where(c => SelectedAttributeFilter.HasFlag(c.ControlInfo.Group));
			}

			FillColumnHeaders(representativeControlStates.ToList());
		}

		/// <summary>
		/// Header models are reused by position after sorting. With 10 existing models and 7
		/// controls, models 0–6 are refilled and 9, 8 and 7 are disposed and removed from the end.
		/// </summary>
		private void FillColumnHeaders(List<IControlStateInfo> representativeControls)
		{
			representativeControls.Sort(ColumnOrder);

			int index = 0;
			foreach (var control in representativeControls)
			{
				ChannelGridColumnHeaderViewModel columnModel;

				if (index >= ColumnViewModels.Count)
				{
					columnModel = new ChannelGridColumnHeaderViewModel();
					columnModel.DisplayOption = DisplayOption;
					ColumnViewModels.Add(columnModel);
				}
				else
				{
					columnModel = ColumnViewModels[index];
				}

				columnModel.RepresentitiveControlInfo = control.ControlInfo;
				index += 1;
			}

			while (ColumnViewModels.Count > representativeControls.Count)
			{
				int lastIndex = ColumnViewModels.Count - 1;
				ColumnViewModels[lastIndex].Dispose();
				ColumnViewModels.RemoveAt(lastIndex);
			}
		}

		public void ClearColumnHeaders()
		{
			if (ColumnViewModels != null)
				ColumnViewModels.DisposeAndClear();
		}

		/// <summary>
		/// Orders by group with the fixture flag cleared, then by wheel, then by id. Two controls
		/// in the same group on wheel 1 with ids 4 and 2 sort as id 2 first.
		/// </summary>
		protected int ColumnOrderByGroupThenId(IControlStateInfo a, IControlStateInfo b)
		{
			var aGroup = a.ControlInfo.Group;
			var bGroup = b.ControlInfo.Group;

			// Ignoring group flags - only fixtures on the list should have fixture flags.
			aGroup &= ~FixtureGroupFlag;
			bGroup &= ~FixtureGroupFlag;

			var result = aGroup.CompareTo(bGroup);

			if (result == 0)
				result = a.ControlInfo.Wheel.CompareTo(b.ControlInfo.Wheel);

			if (result == 0)
				result = a.ControlInfo.Id.CompareTo(b.ControlInfo.Id);

			return result;
		}

		/// <summary>
		/// Generated columns begin at FixedColumnCount. Existing columns are reused and must be
		/// ChannelGridControlColumn, new ones get CellTemplate and a minimum width of 40, and
		/// surplus columns are hidden rather than removed so a later fill can reuse them.
		/// </summary>
		protected virtual void FillColumns()
		{
			if (Grid != null)
			{
				int index = FixedColumnCount;
				foreach (ChannelGridColumnHeaderViewModel header in ColumnViewModels)
				{
					ChannelGridControlColumn column;
					
					if (index >= Grid.Columns.Count)
					{
						column = new ChannelGridControlColumn();
						column.CellTemplate = CellTemplate;
						Grid.Columns.Add(column);
						// At the Tiny factor, 54 × 0.2 + 25 = 35.8, which this minimum raises to
						// 40 on newly created columns.
						column.MinWidth = 40;
					}
					else
					{
						column = Grid.Columns[index] as ChannelGridControlColumn;
					}

					column.Width = CalculateColumnWidth();
					column.Header = header;
					column.ControlId = header.ControlId;
					column.Visibility = Visibility.Visible;
					index += 1;
				}

				for (int i = ColumnViewModels.Count + FixedColumnCount; i < Grid.Columns.Count; i++)
				{
					Grid.Columns[i].Visibility = Visibility.Hidden;
				}
			}
		}

		#endregion

		#region Virtual

		protected abstract IEnumerable<IControlStateInfo> PrepareFixturesForDisplay();

		protected virtual double ColumnWidthSpaceOffset
		{
			get { return 25; }
		}

		protected virtual double BaseColumnWidth
		{
			get { return 54; }
		}

		/// <summary>
		/// Doubles the width for the Source style or when palettes are shown, then applies the
		/// size-mode factor, and adds the fixed offset only after scaling.
		/// </summary>
		private DataGridLength CalculateColumnWidth()
		{
			double expansionFactor = 1;
			
			if (DisplayOption == ControlDisplayStyles.Source || ViewPalettes)
				expansionFactor = 2;

			expansionFactor *= columnSizeModeFactors[ColumnsSizeMode];

			return new DataGridLength(BaseColumnWidth * expansionFactor + ColumnWidthSpaceOffset);
		}

		/// <summary>
		/// Factory used by FixtureViewModels; it requires Fixtures in order to resolve the handle
		/// for the id.
		/// </summary>
		private FixtureViewModelBase CreateAndFillFixtureViewModel(int fixtureId)
		{
			FixtureViewModelBase viewModel = CreateFixtureViewModel();
			SetFixtureViewModelData(viewModel, Fixtures.GetFixtureHandle(fixtureId));
			return viewModel;
		}

		/// <summary>
		/// Disposes the model before removing it from the collection.
		/// </summary>
		protected virtual void RemoveFixtureViewModel(int index)
		{
			FixtureViewModels[index].Dispose();
			FixtureViewModels.RemoveAt(index);
		}

		protected abstract FixtureViewModelBase CreateFixtureViewModel();

		/// <summary>
		/// Display options are applied before the handle is assigned.
		/// </summary>
		protected virtual void SetFixtureViewModelData(FixtureViewModelBase model, FixtureHandle fixture)
		{
			model.SetControlDisplayOptions(GetDisplayOptions());
			model.Handle = fixture;
		}

		protected virtual ChannelGridDisplayOptions GetDisplayOptions()
		{
			return new ChannelGridDisplayOptions()
			{
				DelayTimeActive = DelayTimeActive,
				Style = DisplayOption,
				ViewPalettes = ViewPalettes,
				NumberStyle = NumberStyle,
				TimeCodeDisplayMode = TimeCodeDisplayMode
			};
		}

		#endregion

		/// <summary>
		/// Marking the event handled cancels the DataGrid's built-in column sort.
		/// </summary>
		protected virtual void Grid_Sorting(object sender, DataGridSortingEventArgs e)
		{
			e.Handled = true;
		}

		private bool willFill = false;
		private int cachingFill;

		public DataTemplate CellTemplate
		{
			get { return (DataTemplate)GetValue(CellTemplateProperty); }
			set { SetValue(CellTemplateProperty, value); }
		}

		public FixtureViewModelCollection<FixtureViewModelBase> FixtureViewModels
		{
			get { return (FixtureViewModelCollection<FixtureViewModelBase>)GetValue(FixtureViewModelsProperty); }
			set { SetValue(FixtureViewModelsProperty, value); }
		}

		/// <summary>
		/// The work queue is disposed first so no queued fill or resize runs during teardown.
		/// Clearing the three controllers in turn ends with SetControllers receiving null for all
		/// three. Setting Grid to null unhooks Sorting, and setting Provider to null disposes the
		/// current provider.
		/// </summary>
		public override void Dispose()
		{
			WorkQueue.Dispose();
			base.Dispose();
				
			this.Fixtures = null;
			this.Playbacks = null;
			this.Palettes = null;
			this.PixelMapEffects = null;

			if (FixtureViewModels != null)
				FixtureViewModels.DisposeAndClear();

			this.FixtureViewModels = null;
			
			ClearColumnHeaders();

			this.ColumnViewModels = null;
			this.Grid = null;
			this.Provider = null;
		}
	}
}
