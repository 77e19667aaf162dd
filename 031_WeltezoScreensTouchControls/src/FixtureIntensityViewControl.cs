/*
 * Hosts a fixture intensity view as a layout-configurable touch control, with a view model bound
 * as DataContext and a fixture data source that supplies handles and fixture types. Layout
 * properties are applied on the UI thread in SyncProperties, which routes each value to the data
 * source or the view model. Search bar visibility and search text are echoed back to the layout as
 * ".Set." events through the context executor. Selection changes are published as handle lists,
 * and menu actions build "type:value" search terms. The view model is created before the data
 * source because the data source's update handlers write into it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Weltezo.General.Utilities;

using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;

using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console;

using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Screens.Touch.Controls.FixtureIntensityView;
using Weltezo.Acw.Titan;

namespace Weltezo.Screens.Touch.Controls
{
	/// <summary>
	/// The same ControlId registers the control and menu provider and prefixes every event name
	/// this control registers or fires.
	/// </summary>
	[LayoutControl(ControlId)]
	[MenuProvider(ControlId)]
	public class FixtureIntensityViewControl
		: SkinableScreenControl, INotifyPropertyChanged
	{
		public const string ControlId = "FixtureIntensityViewControl";
		
		internal FixtureIntensityViewViewModel ViewModel { get; set; }
		private FixtureDataSource fixtureDataSource;
		
		/// <summary>
		/// The setter unsubscribes from the old source before swapping and subscribes to the new
		/// one. Assigning the current instance does nothing, so handlers are never attached twice,
		/// and assigning null leaves no subscriptions behind.
		/// </summary>
		private FixtureDataSource FixtureDataSource
		{
			get => fixtureDataSource;
			set
			{
				if (value != fixtureDataSource)
				{
					if(fixtureDataSource != null)
					{
						fixtureDataSource.FixtureHandlesUpdated -= FixtureDataSource_FixtureHandlesUpdated;
						fixtureDataSource.FixtureTypesUpdated -= this.FixtureDataSource_FixtureTypesUpdated;
					}

					fixtureDataSource = value;

					if(fixtureDataSource != null)
					{
						fixtureDataSource.FixtureHandlesUpdated += this.FixtureDataSource_FixtureHandlesUpdated;
						fixtureDataSource.FixtureTypesUpdated += this.FixtureDataSource_FixtureTypesUpdated;
					}
				}
			}
		}
		public static RoutedUICommand CloseSearchBar;
		public static RoutedUICommand FocusSearchBar;
		/// <summary>
		/// Overriding DefaultStyleKey makes WPF look up a default style keyed on this type rather
		/// than the base control's style.
		/// </summary>
		static FixtureIntensityViewControl()
		{
			CloseSearchBar = new RoutedUICommand("Close Search Bar", "CloseSearchBar", typeof(FixtureIntensityViewControl));
			FocusSearchBar = new RoutedUICommand("Focus Search Bar", "FocusSearchBar", typeof(FixtureIntensityViewControl));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(FixtureIntensityViewControl), new FrameworkPropertyMetadata(typeof(FixtureIntensityViewControl)));
		}

		protected ActionProvider actionProvider = new ActionProvider();

		/// <summary>
		/// ViewModel must exist before the data source is assigned, since the data source's update
		/// handlers call into it.
		/// </summary>
		public FixtureIntensityViewControl()
		{
			ViewModel = new FixtureIntensityViewViewModel();
			DataContext = ViewModel;

			FixtureDataSource = new FixtureDataSource();
			
			CommandBindings.Add(new CommandBinding(GlobalUICommands.SetFixtureTypeFilter, this.SetFixtureTypeFilterExecuted));
			CommandBindings.Add(new CommandBinding(CloseSearchBar, this.CloseSearchBarExecuted));
			// A click on a text input raises the FocusSearchBar event instead of focusing locally.
			CommandBindings.Add(new CommandBinding(TextInputControl.Click, this.FocusSearchBarExecuted));
			AddHandler(Weltezo.General.WpfControlLibrary.ViewModelSelectionArea.SelectionChangedEvent, new Weltezo.General.WpfControlLibrary.ViewModelSelectionChangedEventHandler(SelectionChanged));
			RegisterInterfaces();
		}

		/// <summary>
		/// Nulling FixtureDataSource through its setter also unhooks both update handlers.
		/// Assigning Provider null disposes the current action provider through the Provider
		/// setter.
		/// </summary>
		public override void Dispose()
		{
			if (FixtureDataSource != null)
			{
				FixtureDataSource.Dispose();
				FixtureDataSource = null;
			}
			if (ViewModel is not null)
			{
				ViewModel.Dispose();
				ViewModel = null;
			}
			Provider = null;
			base.Dispose();
		}

		/// <summary>
		/// Rebuilds the fixture view models from the data source's current handle list.
		/// </summary>
		private void FixtureDataSource_FixtureHandlesUpdated(object sender, EventArgs e)
		{
			ViewModel.SyncFixtureViewModels(FixtureDataSource.FixtureHandles);
		}

		private void FixtureDataSource_FixtureTypesUpdated(object sender, EventArgs e)
		{
			ViewModel.SyncFixtureTypeViewModels(FixtureDataSource.FixtureModels);
		}

		/// <summary>
		/// The setter disposes the provider being replaced before storing the new one.
		/// </summary>
		protected ActionProvider Provider
		{
			get { return actionProvider; }
			set
			{
				if (actionProvider != null)
				{
					actionProvider.Dispose();
				}
				actionProvider = value;
			}
		}

		/// <summary>
		/// Registration is skipped entirely when no executor is set, so no events are registered in
		/// that case.
		/// </summary>
		public void RegisterInterfaces()
		{
			if (ProviderBase.Executor != null)
			{
				Provider.RegisterProvider(this);
				Provider.TryRegisterEvent(ControlId + ".FixturesSelected");
				Provider.TryRegisterEvent(ControlId + ".PreviewFixturesSelected");

				Provider.TryRegisterEvent(ControlId + ".Set.ShowSearchBar");
				Provider.TryRegisterEvent(ControlId + ".Set.SearchString");
				Provider.TryRegisterEvent(ControlId + ".FocusSearchBar");
			}
			
		}


		/// <summary>
		/// When called off the UI thread, this re-queues itself on the dispatcher, so
		/// SyncProperties only ever runs on the UI thread. A null Properties skips syncing.
		/// </summary>
		protected override void OnPropertiesChanged()
		{
			if (Dispatcher.CheckAccess())
			{
				base.OnPropertiesChanged();
				if (Properties != null)
				{
					SyncProperties();
				}
			}
			else
			{
				Dispatcher.BeginInvoke(new Action(OnPropertiesChanged));
			}
		}

		/// <summary>
		/// Only keys that are present are applied, so absent keys keep earlier values. A value of
		/// the wrong type falls back to the default shown. For example, a "ShowCells" value that is
		/// not a bool gives IncludeCells false.
		/// </summary>
		protected virtual void SyncProperties()
		{

			ActionParameter property;
			if (Properties.TryGetValue("Editor", out property))
			{
				this.FixtureDataSource.Editor = property.Value as EditorController;
			}
			if (Properties.TryGetValue("Handles", out property))
			{
				this.FixtureDataSource.Handles = property.Value as HandleController;
			}
			if (Properties.TryGetValue("Groups", out property))
			{
				this.FixtureDataSource.Groups = property.Value as GroupController;
			}
			if (Properties.TryGetValue("Playbacks", out property))
			{
				this.FixtureDataSource.Playbacks = property.Value as PlaybackController;
				// The view model reads the same playback controller that the data source was just
				// given.
				ViewModel.Playbacks = this.FixtureDataSource.Playbacks;
			}
			if (Properties.TryGetValue("Shapes", out property))
			{
				ViewModel.Shapes = property.Value as ShapeController;
			}

			if (Properties.TryGetValue("CurrentViewSource", out property))
			{
				this.FixtureDataSource.CurrentViewSource = property.Value as DataSourceView? ?? DataSourceView.All;
			}

			if (Properties.TryGetValue("SortMode", out property))
			{
				this.FixtureDataSource.SortMode = property.Value as ChannelGridSortMode? ?? ChannelGridSortMode.UserNumber;
			}

			if (Properties.TryGetValue("ShowCells", out property))
			{
				this.FixtureDataSource.IncludeCells = property.Value as bool? ?? false;
			}

			if (Properties.TryGetValue("Fixtures", out property))
			{
                this.FixtureDataSource.Fixtures = property.Value as FixtureController;
                ViewModel.FixtureController = this.FixtureDataSource.Fixtures;
			}

			// The type filter only holds while "ShowSelectedFixtureTypeFilter" is present and
			// true. Otherwise the id is reset to 0 on every sync. For example, a filter of 5 with
			// the flag false yields 0.
			bool typeFilterValid = false;
			if (Properties.TryGetValue("ShowSelectedFixtureTypeFilter", out property))
			{
				typeFilterValid = property.Value as bool? ?? false;
				ViewModel.ShowSelectedFixtureTypeFilter = typeFilterValid;
			}
            
			if (typeFilterValid && Properties.TryGetValue("SelectedFixtureTypeFilter", out property))
			{
				SelectedFixtureTypeId = property.Value as int? ?? 0;
                
			}
			else
			{
				SelectedFixtureTypeId = 0;
			}

			if(Properties.TryGetValue("TitleNumberDisplay", out property))
			{
				ViewModel.TitleNumberDisplay = property.Value is TitleNumberDisplay titleNumberDisplay ? titleNumberDisplay : TitleNumberDisplay.UserNumber;
            }
            
			if (Properties.TryGetValue("ShowLegend", out property))
			{
                ViewModel.ShowLegend = property.Value as bool? ?? true;
            }
			if (Properties.TryGetValue("ShowCueInformation", out property))
			{
                ViewModel.ShowCueInformation = property.Value as bool? ?? true;
            }
			if (Properties.TryGetValue("ShowAttributeMask", out property))
			{
                ViewModel.ShowAttributeMask = property.Value as bool? ?? true;
            }
			if (Properties.TryGetValue("ShowStatusIcons", out property))
			{
                ViewModel.ShowStatusIcons = property.Value as bool? ?? true;
            }
			if (Properties.TryGetValue("ShowHalo", out property))
			{
                ViewModel.ShowHalo = property.Value is HandleHaloView haloView ? haloView : HandleHaloView.Custom;
            }

			if (Properties.TryGetValue("ShowTrackedLevels", out property))
			{
				this.FixtureDataSource.ShowTrackedLevels = property.Value as bool? ?? true;
			}

			// Runs last, so the view model sees every value assigned above.
			ViewModel.SyncProperties();
		}

		/// <summary>
		/// Search bar and search string changes are handled here, and every other property goes to
		/// the base class.
		/// </summary>
		protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
		{
			switch (e.PropertyId)
			{
				case "ShowSearchBar":
					ShowSearchBar = e.NewValue as bool? ?? false;
					break;
				case "SearchString":
					SearchString = e.NewValue as string;
					break;
				default:
					base.OnPropertyChanged(e);
					break;
			}
		}

		/// <summary>
		/// Stored in the data source, and PropertyChanged is raised only when the value actually
		/// changes.
		/// </summary>
		public int SelectedFixtureTypeId
		{
			get
			{
				return FixtureDataSource.SelectedFixtureTypeId;
			}
			set
			{
				if (value != FixtureDataSource.SelectedFixtureTypeId)
				{
                    FixtureDataSource.SelectedFixtureTypeId = value;
					RaisePropertyChanged(nameof(SelectedFixtureTypeId));
				}
			}
		}

		/// <summary>
		/// Negative ids are ignored. When the layout defines "SelectedFixtureTypeFilter", the id is
		/// written to that parameter so it flows through the property system. Otherwise it is set
		/// directly.
		/// </summary>
		protected void SetFixtureTypeFilterExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			var fixtureModelId = (int)e.Parameter;

			if (fixtureModelId >= 0)
			{
				if (Properties.TryGetValue("SelectedFixtureTypeFilter", out var property))
				{
					property.Value = fixtureModelId;
				}
				else
				{
					SelectedFixtureTypeId = fixtureModelId;
				}
			}
		}

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;
		private void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion


		/// <summary>
		/// The Preview flag picks which of the two selection events is fired. The payload holds the
		/// Handle of each selected FixtureIntensityViewModel, and other selected item types are
		/// skipped.
		/// </summary>
		private void SelectionChanged(object sender, Weltezo.General.WpfControlLibrary.ViewModelSelectionEventArgs e)
		{
			if (ContextExecutor != null)
			{
				ContextExecutor.BeginFireEvent(ControlId + (e.Preview ? ".PreviewFixturesSelected" : ".FixturesSelected"), new ActionParameter("handles", e.Selection.OfType<FixtureIntensityViewModel>().SelectNotNull(m => m.Handle)));
			}
		}

		/// <summary>
		/// Builds names such as "FixtureIntensityViewControl.Set.SearchString", matching the events
		/// registered in RegisterInterfaces.
		/// </summary>
		private void FireChangePropertyEvent(string propertyId, object value)
		{
			if (ContextExecutor != null)
			{
				ContextExecutor.BeginFireEvent(ControlId + ".Set." + propertyId, new ActionParameter("value", value));
			}
		}

		/// <summary>
		/// Hiding the bar also clears the search text, so Set.ShowSearchBar fires first and
		/// Set.SearchString follows.
		/// </summary>
		public bool ShowSearchBar
		{
			get => ViewModel.ShowSearchBar;
			set
			{
				if (value != ShowSearchBar)
				{
					ViewModel.ShowSearchBar = value;
					FireChangePropertyEvent(nameof(ShowSearchBar), value);
					if (!value)
					{
						SearchString = String.Empty;
					}
				}
			}
		}

		/// <summary>
		/// Null is normalized to empty so that null and "" count as equal. The change event fires
		/// only on a real change, which keeps a value echoed back through OnPropertyChanged from
		/// firing again.
		/// </summary>
		public string SearchString
		{
			get => FixtureDataSource.SearchString;
			set
			{
				if (value == null)
				{
					value = String.Empty;
				}
				if (value != SearchString)
				{
					FixtureDataSource.SearchString = value;
					FireChangePropertyEvent(nameof(SearchString), value);
				}
			}
		}

		protected void CloseSearchBarExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			ShowSearchBar = false;
		}

		protected void FocusSearchBarExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			ContextExecutor?.BeginFireEvent(ControlId + ".FocusSearchBar");
		}


		/// <summary>
		/// Reads the current text, appends to a local copy, and writes back once, so only one
		/// Set.SearchString event fires.
		/// </summary>
		private void AppendSearchTerm(string type, string value)
		{
			var searchString = SearchString;
			AppendSearchTerm(ref searchString, type, value);
			SearchString = searchString;
		}

		/// <summary>
		/// Values containing whitespace are quoted. For example, type "group" with value "Front
		/// Wash" gives group:"Front Wash". A blank search string is replaced by the term, and
		/// otherwise the term is added after a single space.
		/// </summary>
		private void AppendSearchTerm(ref string searchString, string type, string value)
		{
			if (value.Any(ch => Char.IsWhiteSpace(ch)))
			{
				value = String.Format("\"{0}\"", value);
			}

			var appendText = string.Format("{0}:{1}", type, value);

			if (String.IsNullOrWhiteSpace(searchString))
			{
				searchString = appendText;
			}
			else
			{
				searchString = searchString + " " + appendText;
			}
		}

		/// <summary>
		/// Adds the handle's description as a "group:" term.
		/// </summary>
		[MenuAction("AppendGroupToSearch", "Select If Group")]
		public void AppendGroupToSearch(Handle handle)
		{
			AppendSearchTerm("group", handle.GetDescription(true));
		}

		/// <summary>
		/// Playbacks use the "if" term type, the same one used for cues below.
		/// </summary>
		[MenuAction("AppendPlaybackToSearch", "Select If Playback")]
		public void AppendPlaybackToSearch(Handle handle)
		{
			AppendSearchTerm("if", handle.GetDescription(true));
		}

		/// <summary>
		/// Both terms are appended to a local copy and assigned once, so a single change event
		/// fires. A cue handle looks up its playback by id only when Playbacks is set, while an
		/// unfolded step uses its source handle. Any other handle type leaves the text unchanged,
		/// and when both are found the playback term comes before the cue term.
		/// </summary>
		[MenuAction("AppendCueToSearch", "Select If Cue")]
		public void AppendCueToSearch(Handle handle)
		{
			var searchString = SearchString;
			PlaybackHandle playback = null;
			string cueString = null;
			switch (handle)
			{
				case PlaybackCueHandle cueHandle:
					if (FixtureDataSource != null && FixtureDataSource.Playbacks != null)
					{
						playback = FixtureDataSource.Playbacks.GetPlaybackHandle(cueHandle.PlaybackId, true, true);
					}
					cueString = cueHandle.Info.Cue.GetDescription();
					break;
				case UnfoldedPlaybackStepHandle unfoldedHandle:
					playback = unfoldedHandle.SourceHandle as PlaybackHandle;
					cueString = unfoldedHandle.GetDescription(true);
					break;
				default:
					break;
			}

			if(playback != null)
			{
				AppendSearchTerm(ref searchString, "if", playback.GetDescription(true));
			}

			if(!String.IsNullOrWhiteSpace(cueString))
			{
				AppendSearchTerm(ref searchString, "if", cueString);
            }

			SearchString = searchString;

		}
	}
}
