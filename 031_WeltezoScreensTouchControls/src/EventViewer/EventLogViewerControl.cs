/*
 * Shows event log entries in a filterable list. An EventLogController supplies entry ids into
 * ItemsSource, and any change to ItemsSource, SeverityLevel or SelectedCategory reruns Fill. Fill
 * looks each id up, rebuilds the category buttons and syncs Items with the entries that pass both
 * filters, newest first. The controller's LogChanged event re-reads all ids on the dispatcher, and
 * layout Properties can set the controller, category and severity. Selection is tracked by entry
 * id rather than by grid row, so it survives refills, and it is shown through each view model's
 * IsSelected flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Weltezo.Titan.Controllers.Info;
using Weltezo.General.WpfControlLibrary;
using System.Linq;
using System.Collections.Generic;

namespace Weltezo.Screens.Touch.Controls.EventViewer
{
	[LayoutControl("EventLog")]
	public class EventLogViewerControl : SkinableScreenControl
	{
		/// <summary>
		/// Id of the selected entry, held outside the dependency property system. It starts as
		/// Guid.Empty, and Fill compares every entry's id against it so the highlight is restored
		/// after each refill.
		/// </summary>
		private Guid selectedItemId;
		/// <summary>
		/// Identifies the <see cref="SelectedItem"/> property.
		/// </summary>
		public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem",
																		typeof(LogEntryViewModel),
																		typeof(EventLogViewerControl),
																		new UIPropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="Items"/> property.
		/// </summary>
		public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items",
																		typeof(ObservableCollection<LogEntryViewModel>),
																		typeof(EventLogViewerControl),
																		new UIPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="ItemsSource"/> property.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
                                                                        "ItemsSource",
                                                                        typeof(IEnumerable<Guid>),
                                                                        typeof(EventLogViewerControl),
                                                                        new FrameworkPropertyMetadata(null,
																									  OnItemsSourceChanged));

		/// <summary>
		/// Severity filter: Fill keeps entries whose Severity compares less than or equal to this
		/// value. Defaults to Information and reruns Fill on change.
		/// </summary>
		public static readonly DependencyProperty SeverityLevelProperty = DependencyProperty.Register("SeverityLevel",
																		typeof(AcwTraceEventType),
																		typeof(EventLogViewerControl),
																		(new FrameworkPropertyMetadata(AcwTraceEventType.Information,
																									   OnSeverityLevelChanged)));
		/// <summary>
		/// One button per distinct category in the current log, plus a leading "All" button;
		/// rebuilt on every Fill.
		/// </summary>
		public static readonly DependencyProperty CategoryButtonsProperty = DependencyProperty.Register("CategoryButtons",
																		typeof(ObservableCollection<FilterButtonViewModel>),
																		typeof(EventLogViewerControl),
																		new UIPropertyMetadata(null));

		/// <summary>
		/// Fixed set of five severity buttons created in the constructor; afterwards only their
		/// IsSelected flags change.
		/// </summary>
		public static readonly DependencyProperty SeverityButtonsProperty = DependencyProperty.Register("SeverityButtons",
																		typeof(ObservableCollection<FilterButtonViewModel>),
																		typeof(EventLogViewerControl),
																		new UIPropertyMetadata(null));

		/// <summary>
		/// Category filter. "All", null or empty shows every category; any other value keeps only
		/// entries whose CategoryString equals it exactly.
		/// </summary>
		public static readonly DependencyProperty SelectedCategoryProperty = DependencyProperty.Register("SelectedCategory",
																					typeof(string),
																					typeof(EventLogViewerControl),
																					new FrameworkPropertyMetadata("All",
																												  OnSelectedCategoryChanged));

		/// <summary>
		/// Backing field for LoggingController, whose setter also manages the LogChanged
		/// subscription.
		/// </summary>
		EventLogController eventLogController = null;

		static EventLogViewerControl()
		{
			// Points DefaultStyleKey at this type so WPF applies the theme style defined for
			// EventLogViewerControl rather than the base class's style.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(EventLogViewerControl),
													 new FrameworkPropertyMetadata(typeof(EventLogViewerControl)));
		}

		public EventLogViewerControl()
		{
			// The collections are created per instance because the dependency property defaults
			// are null, and Fill and the selection code use these collections without null checks.
			this.Items = new ObservableCollection<LogEntryViewModel>();
			CategoryButtons = new ObservableCollection<FilterButtonViewModel>();
			// Button Tags hold System.Diagnostics TraceEventType values from Critical to Verbose;
			// OnSeverityLevelChanged casts each Tag to AcwTraceEventType when marking the current
			// level.
			SeverityButtons = new ObservableCollection<FilterButtonViewModel>(new[]
																			  	{
																			  		new FilterButtonViewModel { Id = TraceEventType.Critical.ToString(), Tag = TraceEventType.Critical },
																			  		new FilterButtonViewModel { Id = TraceEventType.Error.ToString(), Tag = TraceEventType.Error },
																			  		new FilterButtonViewModel { Id = TraceEventType.Warning.ToString(), Tag = TraceEventType.Warning },
																			  		new FilterButtonViewModel { Id = TraceEventType.Information.ToString(), Tag = TraceEventType.Information },
																			  		new FilterButtonViewModel { Id = TraceEventType.Verbose.ToString(), Tag = TraceEventType.Verbose }
																			  	});

			// Keeping the default SeverityLevel never raises the change callback, so this call
			// marks the button for the starting level. Fill does nothing here because ItemsSource
			// is still null.
			OnSeverityLevelChanged();

			// Catches SelectionChanged bubbling up from any Selector inside the control's
			// template, such as the DataGrid.
			this.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(this.GridSelectionChanged));
			// The command parameter must be a boxed AcwTraceEventType for SetSeverity and a string
			// for SetCategory, or the casts in the handlers throw.
			CommandBindings.Add(new CommandBinding(SetSeverity, SetSeverityExecuted));
			CommandBindings.Add(new CommandBinding(SetCategory, SetCategoryExecuted));
		}

		/// <summary>
		/// Turns a grid pick into SelectedItemId, then clears the grid's own selection. The
		/// highlight then comes only from IsSelected, and tapping the same row again raises a new
		/// SelectionChanged.
		/// </summary>
		private void GridSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			DataGrid dataGrid = e.OriginalSource as DataGrid;
			// Only the first added item counts. The clearing below raises SelectionChanged again
			// with no added items, and this check skips that event.
			if (e.AddedItems.Count > 0) {
				SelectedItemId = ((LogEntryViewModel) e.AddedItems[0]).Info.LogEntry.Id;
			}

			if (dataGrid != null) {
				dataGrid.SelectedItem = null;
				dataGrid.SelectedCells.Clear();
			}
		}

		/// <summary>
		/// Does nothing when the id is unchanged. Otherwise it looks the id up in Items, so
		/// SelectedItem becomes null if the id is absent, and sets IsSelected true on that one view
		/// model and false on all others.
		/// </summary>
		public Guid SelectedItemId
		{
			get
			{
				return this.selectedItemId;
			}
			set
			{
				if (this.selectedItemId != value) {
					this.selectedItemId = value;
					this.SelectedItem = Items.FirstOrDefault(i => i.Info.LogEntry.Id == this.selectedItemId);
					foreach (LogEntryViewModel logEntryViewModel in this.Items) {
						logEntryViewModel.IsSelected = logEntryViewModel == this.SelectedItem;
					}
				}
			}
		}

		public LogEntryViewModel SelectedItem
		{
			get
			{
				return (LogEntryViewModel) GetValue(SelectedItemProperty);
			}
			set
			{
				SetValue(SelectedItemProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets the items.
		/// </summary>
		/// <value>The items.</value>
		public ObservableCollection<LogEntryViewModel> Items
		{
			get
			{
				return (ObservableCollection<LogEntryViewModel>) GetValue(ItemsProperty);
			}
			set
			{
				SetValue(ItemsProperty, value);
			}
		}



        public IEnumerable<Guid> ItemsSource
        {
            get
            {
                return (IEnumerable<Guid>)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EventLogViewerControl control = (EventLogViewerControl)d;
            IEnumerable<Guid> oldItemsSource = (IEnumerable<Guid>)e.OldValue;
            IEnumerable<Guid> newItemsSource = control.ItemsSource;
            control.OnItemsSourceChanged(oldItemsSource, newItemsSource);
        }
        /// <summary>
        /// Called when the <see cref="ItemsSource"/> Property is changed.
        /// </summary>
        /// <param name="oldItemsSource">The old value of the <see cref="ItemsSource"/> property.</param>
        /// <param name="newItemsSource">The new value of the <see cref="ItemsSource"/> property.</param>
        protected virtual void OnItemsSourceChanged(
            IEnumerable<Guid> oldItemsSource, IEnumerable<Guid> newItemsSource)
        {
            // Any new ItemsSource reference reruns Fill; a null source leaves Items and
            // CategoryButtons as they were.
            Fill();
        }

        public AcwTraceEventType SeverityLevel
		{
			get
			{
				return (AcwTraceEventType) GetValue(SeverityLevelProperty);
			}
			set
			{
				SetValue(SeverityLevelProperty, value);
			}
		}

		static void OnSeverityLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			EventLogViewerControl control = (EventLogViewerControl)d;
			AcwTraceEventType oldValue = (AcwTraceEventType) e.OldValue;
			AcwTraceEventType newValue = control.SeverityLevel;
			control.OnSeverityLevelChanged();
		}

		/// <summary>
		/// Called when the <see cref="SeverityLevel"/> Property is changed.
		/// </summary>
		protected virtual void OnSeverityLevelChanged()
		{
			// Fill runs first, then the buttons are re-marked so that only the button whose Tag
			// equals the new level is selected.
			Fill();
			foreach (FilterButtonViewModel item in SeverityButtons)
			{
				item.IsSelected = (AcwTraceEventType) item.Tag == SeverityLevel;
			}
		}

		public ObservableCollection<FilterButtonViewModel> CategoryButtons
		{
			get
			{
				return (ObservableCollection<FilterButtonViewModel>)GetValue(CategoryButtonsProperty);
			}
			set
			{
				SetValue(CategoryButtonsProperty, value);
			}
		}

		public ObservableCollection<FilterButtonViewModel> SeverityButtons
		{
			get
			{
				return (ObservableCollection<FilterButtonViewModel>)GetValue(SeverityButtonsProperty);
			}
			set
			{
				SetValue(SeverityButtonsProperty, value);
			}
		}

		public string SelectedCategory
		{
			get
			{
				return (string)GetValue(SelectedCategoryProperty);
			}
			set
			{
				SetValue(SelectedCategoryProperty, value);
			}
		}

		static void OnSelectedCategoryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			EventLogViewerControl control = (EventLogViewerControl)d;
			string oldSelectCategory = (string)e.OldValue;
			string newSelectedCategory = control.SelectedCategory;
			control.OnSelectedCategoryChanged(oldSelectCategory, newSelectedCategory);
		}

		/// <summary>
		/// Called when the <see cref="SelectedCategory"/> Property is changed.
		/// </summary>
		/// <param name="oldSelectedCategory">The old value of the <see cref="SelectedCategory"/> property.</param>
		/// <param name="newSelectedCategory">The new value of the <see cref="SelectedCategory"/> property.</param>
		protected virtual void OnSelectedCategoryChanged(string oldSelectedCategory, string newSelectedCategory)
		{
			Fill();
		}

        /// <summary>
        /// Replaces ItemsSource with the controller's full id list. WPF calls OnItemsSourceChanged
        /// only when the returned collection is a different instance from the current one, so a
        /// reused instance would not trigger a refill.
        /// </summary>
        private void FillFromLoggingController()
        {
            if (this.LoggingController != null) {
                this.ItemsSource = this.LoggingController.GetAllLogEntryIds();
            }
        }

		/// <summary>
		/// Resolves each id through LoggingController and drops ids whose info or entry is null,
		/// then syncs both collections from that list. Example: entries in categories Net, Disk and
		/// Net with SelectedCategory "Net" give the buttons All, Disk and Net, with Net marked.
		/// Items then holds the Net entries that pass the severity filter, newest TimeStamp first.
		/// </summary>
		void Fill()
		{
            if (ItemsSource != null)
            {
				// ToList runs the lookups once, although the list is enumerated twice below.
				List<EventLogEntryStateInfo> logList =
					ItemsSource.Select(id => LoggingController.GetLogEntry(id)).Where(logInfo => logInfo != null && logInfo.LogEntry != null).ToList();

				// "All" always comes first; the remaining categories are distinct and sorted.
				this.CategoryButtons.SyncModels(Enumerable.Repeat("All", 1).Concat(logList.Select(log => log.LogEntry.CategoryString).Distinct().OrderBy(a => a)), (info, model) => {
					model.Id = info;
					model.Tag = info;
					model.IsSelected = info == this.SelectedCategory;
				});

				this.Items.SyncModels(logList.Where(logInfo => (string.IsNullOrEmpty(SelectedCategory) || SelectedCategory == "All" || SelectedCategory == logInfo.LogEntry.CategoryString) &&
																	(logInfo.LogEntry.Severity <= SeverityLevel)).OrderByDescending(log => log.LogEntry.TimeStamp), (info, model) =>
																	{
																		model.Info = info;
																		// Reapplies the selection by id so a selected entry
																		// stays highlighted across refills. If that entry is
																		// filtered out, no row is marked but SelectedItemId
																		// keeps its value.
																		model.IsSelected = info.LogEntry.Id == SelectedItemId;
																	}
																);
			}
		}

		public EventLogController LoggingController
		{
			get
			{
				return eventLogController;
			}
			set
            {
                // Assigning the same controller again does nothing. Otherwise the old controller
                // is detached before the new one is attached, so LogChanged is never handled
                // twice, and then the ids are reloaded.
                if (eventLogController != value)
                {
                    if (eventLogController != null)
                    {
                        eventLogController.LogChanged -= new EventHandler(eventLogController_LogChanged);
                    }
					eventLogController = value;
					if (eventLogController != null)
					{
						eventLogController.LogChanged += new EventHandler(eventLogController_LogChanged);
					}
                    FillFromLoggingController();
                }
			}
		}

		/// <summary>
		/// BeginInvoke queues the refill, so whoever raises LogChanged does not wait for it, and
		/// each event queues a separate refill.
		/// </summary>
		void eventLogController_LogChanged(object sender, EventArgs e)
		{
            // Do this on the dispatcher thread
            Dispatcher.BeginInvoke(
                 new VoidHandler(FillFromLoggingController));
        }

		/// <summary>
		/// Applies layout properties at once on the UI thread and otherwise posts them to the
		/// dispatcher, because they set dependency properties owned by the control's thread.
		/// </summary>
		protected override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();
            if (Dispatcher.CheckAccess())
            {
                PropertiesChanged();
            }
            else
            {
                Dispatcher.BeginInvoke(
                    new VoidHandler(PropertiesChanged));
            }
		}

		/// <summary>
		/// Order matters: the controller is set first so that the category and severity setters,
		/// each of which reruns Fill, resolve ids against it. Values are cast directly, so a value
		/// of the wrong type throws.
		/// </summary>
		void PropertiesChanged()
		{
			if (Properties != null)
			{
				ActionParameter actionParameter;
				if (Properties.TryGetValue("LoggingController", out actionParameter))
				{
					LoggingController = (EventLogController) actionParameter.Value;
				}

				if (Properties.TryGetValue("SelectedCategory", out actionParameter))
				{
					SelectedCategory = (string) actionParameter.Value;
				}

				if (Properties.TryGetValue("SeverityLevel", out actionParameter))
				{
					SeverityLevel = (AcwTraceEventType)actionParameter.Value;
				}
			}
		}

		public static RoutedUICommand SetSeverity = new RoutedUICommand("Set Severity Level", "SetSeverity", typeof(EventLogViewerControl));
		public static RoutedUICommand SetCategory = new RoutedUICommand("Set Category", "SetCategory", typeof(EventLogViewerControl));


		private void SetSeverityExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			this.SeverityLevel = (AcwTraceEventType) e.Parameter;
		}

		private void SetCategoryExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			this.SelectedCategory = (string) e.Parameter;
		}

		/// <summary>
		/// Clearing the controller removes the LogChanged subscription before base disposal, so the
		/// controller no longer references this control.
		/// </summary>
		public override void Dispose()
		{
			this.LoggingController = null;
			base.Dispose();
		}
	}
}
