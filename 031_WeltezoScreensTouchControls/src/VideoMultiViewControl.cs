namespace Weltezo.Screens.Touch.Controls
{
    using NewTek;
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Weltezo.General.ExceptionHandling;
    using Weltezo.General.WpfControlLibrary;
    using Weltezo.Menus;
    using Weltezo.Menus.Property;
    using Weltezo.Menus.Providers;
    using Weltezo.Screens.Touch.Controls.VideoMultiView;
    using Weltezo.Screens.Layout;
    using Weltezo.Screens.Layout.Wpf;
    using System.Diagnostics;
    using Weltezo.Acw.Ai;
    using System.Windows.Controls;

    /// <summary>
    /// Shows NDI streams in a grid of sections. Each section "SectionN" is mapped to a stream id
    /// through the "SectionNId" property. The chosen sources are stored as a list in the
    /// "SectionSources" parameter.
    /// </summary>
    [LayoutControl("VideoMultiView")]
    public class VideoMultiViewControl : SkinableScreenControl
    {
        /// <summary>
        /// Dependency property for the connected sources collection.
        /// </summary>
        public static readonly DependencyProperty ConnectedSourceProperty =
            DependencyProperty.Register(
                nameof(ConnectedSources),
                typeof(SourceLookup),
                typeof(VideoMultiViewControl),
                new PropertyMetadata(new SourceLookup()));

        /// <summary>
        /// Dependency property for the layout mode.
        /// </summary>
        public static readonly DependencyProperty LayoutModeProperty =
            DependencyProperty.Register(
                nameof(LayoutMode),
                typeof(VideoLayoutMode),
                typeof(VideoMultiViewControl));

        /// <summary>
        /// Dependency property for show title.
        /// </summary>
        public static readonly DependencyProperty ShowTitleProperty =
            DependencyProperty.Register(
                nameof(ShowTitle),
                typeof(bool),
                typeof(VideoMultiViewControl),
                new PropertyMetadata(true));

        /// <summary>
        /// Dependency property for checking if NDI has been successfully initialized.
        /// </summary>
        public static readonly DependencyProperty NdiInitializedProperty =
            DependencyProperty.Register(
                nameof(NdiInitialized),
                typeof(bool),
                typeof(VideoMultiViewControl),
                new PropertyMetadata(true));

        /// <summary>
        /// Dependency property for the video frame rate in frames per seconds.
        /// </summary>
        public static readonly DependencyProperty VideoFrameRateProperty =
            DependencyProperty.Register(nameof(VideoFrameRate), typeof(int), typeof(VideoMultiViewControl), new PropertyMetadata(30));

        /// <summary>
        /// The routed UI command to enter edit mode.
        /// </summary>
        public static RoutedUICommand BeginEdit = new RoutedUICommand("Starts edit mode allowing the user to select a source.", nameof(BeginEdit), typeof(VideoMultiViewControl));

        /// <summary>
        /// The routed UI command to select an NDI stream.
        /// </summary>
        public static RoutedUICommand SelectStream = new RoutedUICommand("Selects an NDI stream for display", nameof(SelectStream), typeof(VideoMultiViewControl));

        /// <summary>
        /// The routed UI command to clear an NDI stream.
        /// </summary>
        public static RoutedUICommand ClearStream = new RoutedUICommand("Clears the active NDI stream", nameof(ClearStream), typeof(VideoMultiViewControl));

        /// <summary>
        /// Dependency property for edit mode.
        /// </summary>
        public static readonly DependencyProperty EditModeProperty =
            DependencyProperty.Register(
                nameof(EditMode),
                typeof(bool), typeof(VideoMultiViewControl),
                new PropertyMetadata(false, OnEditModeChanged));

        /// <summary>
        /// Dependency property for the edit section, which is the section the user is currently trying to connect a source to.
        /// </summary>
        public static readonly DependencyProperty EditSectionProperty =
            DependencyProperty.Register(
                nameof(EditSection),
                typeof(int),
                typeof(VideoMultiViewControl),
                new PropertyMetadata(0));

        /// <summary>
        /// Dependency property for the edit selected stream, which is the stream the user has selected to connect to a section.
        /// </summary>
        public static readonly DependencyProperty EditSelectedStreamProperty =
            DependencyProperty.Register(
                nameof(EditSelectedStream),
                typeof(NewTek.NDI.Source),
                typeof(VideoMultiViewControl),
                new PropertyMetadata(null));

        /// <summary>
        /// The instance of the singleton NDI helper class.
        /// </summary>
        private NdiHelper ndiHelper;

        /// <summary>
        /// Dependency property for the search results.
        /// </summary>
        public static readonly DependencyProperty SearchResultsProperty =
            DependencyProperty.Register(
                nameof(SearchResults),
                typeof(ObservableCollection<NdiSourceViewModel>),
                typeof(VideoMultiViewControl),
                new PropertyMetadata(new ObservableCollection<NdiSourceViewModel>()));

        /// <summary>
        /// The timer which polls the target video frame rate every two seconds.
        /// </summary>
        private DispatcherTimer cpuPollTimer;

        /// <summary>
        /// Initializes static members of the <see cref="VideoMultiViewControl"/> class.
        /// Static constructor.
        /// </summary>
        static VideoMultiViewControl()
        {
            // Points the default style key at this type so the control takes its template from the
            // theme style for VideoMultiViewControl.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VideoMultiViewControl), new FrameworkPropertyMetadata(typeof(VideoMultiViewControl)));
        }

        /// <summary>
        /// The control owns this provider. The Provider setter disposes the one it replaces, and
        /// Dispose releases the current one.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();

        public VideoMultiViewControl()
        {
            // When initialization fails, neither the helper nor the poll timer is created, so
            // ndiHelper stays null and VideoFrameRate keeps its default of 30.
            if (!NDIlib.initialize())
            {
                // The CPU check only chooses which message is logged. Both branches end the same
                // way.
                if (!NDIlib.is_supported_CPU())
                {
                    ExceptionManager.LogException(new Exception("Failed to initialize the NDI library. The CPU is not supported."), TraceEventType.Critical);
                }
                else
                {
                    ExceptionManager.LogException(new Exception("Failed to initialize the NDI library."), TraceEventType.Critical);
                }

                // NdiInitialized is registered with a default of true, and this is the only place
                // it is cleared.
                NdiInitialized = false;
            }
            else
            {
                // The helper is a shared singleton. Its finder disposal is watched so stale search
                // results can be dropped.
                this.ndiHelper = NdiHelper.Instance;
                this.ndiHelper.NdiFinderDisposed += this.NdiHelper_NdiFinderDisposed;

                // A DispatcherTimer ticks on the UI thread, so the tick handler can set a
                // dependency property directly.
                this.cpuPollTimer = new DispatcherTimer();
                this.cpuPollTimer.Interval = TimeSpan.FromSeconds(2);
                this.cpuPollTimer.Tick += this.CpuPollTimer_Tick;
                this.cpuPollTimer.Start();
            }

            // LayoutMode was registered without default metadata, so the constructor sets it
            // explicitly.
            LayoutMode = VideoLayoutMode.Single;

            // Each instance gets its own search results; the registered default is shared by all
            // views.
            SearchResults = new ObservableCollection<NdiSourceViewModel>();

            // Template bindings resolve against the control's own dependency properties.
            this.DataContext = this;

            this.CommandBindings.Add(new CommandBinding(BeginEdit, this.BeginEditExecuted));
            this.CommandBindings.Add(new CommandBinding(SelectStream, this.SelectStreamExecuted));
            this.CommandBindings.Add(new CommandBinding(ClearStream, this.ClearStreamExecuted));
            // The standard Close command is reused to leave edit mode without changing any source.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, this.CancelEditExecuted));
        }

        /// <summary>
        /// Order matters here. Setting EditMode to false ends a running search through
        /// OnEditModeChanged, and EndSearch reads ndiHelper, so it must run before ndiHelper is
        /// cleared.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            this.Provider.Dispose();
            this.EditMode = false;

            // unsunscribe from NDI helper.
            if (this.ndiHelper != null)
            {
                this.ndiHelper.NdiFinderDisposed -= this.NdiHelper_NdiFinderDisposed;
                this.ndiHelper = null;
            }

            // dispose of model collections.
            this.SearchResults.DisposeAndClear();
            this.SearchResults = null;

            // stop timer.
            if (this.cpuPollTimer != null)
            {
                // Stopping and unhooking the timer keeps a later tick from reading ndiHelper,
                // which is already null at this point.
                this.cpuPollTimer.Stop();
                this.cpuPollTimer.Tick -= this.CpuPollTimer_Tick;
                this.cpuPollTimer = null;
            }

            // Cleanup NDI
            NDIlib.destroy();
        }

        /// <summary>
        /// Assigning a new provider disposes the previous one first.
        /// </summary>
        protected ActionProvider Provider
        {
            get
            {
                return this.actionProvider;
            }

            set
            {
                if (this.actionProvider != null)
                {
                    this.actionProvider.Dispose();
                }

                this.actionProvider = value;
            }
        }

        /// <summary>
        /// Property changes can arrive on any thread. Work runs only on the dispatcher thread, and
        /// any exception is logged at Error level rather than passed back to the caller.
        /// </summary>
        protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
        {
            try
            {
                if (this.Dispatcher.CheckAccess())
                {
                    switch (e.PropertyId)
                    {
                        case nameof(VideoMultiViewControl.ShowTitle):
                            // A value that is not a bool falls back to true, the registered
                            // default.
                            this.ShowTitle = e.NewValue is bool val ? val : true;
                            break;

                        case nameof(VideoMultiViewControl.LayoutMode):
                            // A value that is not a VideoLayoutMode falls back to Single, the same
                            // value the constructor sets.
                            this.LayoutMode = e.NewValue is VideoLayoutMode mode ? mode : VideoLayoutMode.Single;
                            break;

                        case "SectionSources":
                            // A value of any other type leaves ConnectedSources unchanged.
                            if (e.NewValue is List<AcwVideoSource> sources)
                            {
                                var lookup = new Dictionary<string, string>();
                                // Section numbers are scanned from 1 up to the first one without a
                                // "SectionNId" property. With Section1Id, Section2Id and
                                // Section4Id present, only Section1 and Section2 are mapped.
                                var index = 1;
                                while (this.Properties.TryGetValue($"Section{index}Id", out ActionParameter item))
                                {
                                    // A non-string id becomes null.
                                    lookup[$"Section{index}"] = item.Value as string;
                                    index += 1;
                                }

                                // ToDictionary throws on a duplicate Id. The catch below logs it,
                                // and the previous ConnectedSources stays in place.
                                this.ConnectedSources = new SourceLookup(sources.ToDictionary(item => item.Id, element => new NewTek.NDI.Source(element.DeviceName, element.StreamName)), lookup);
                            }

                            break;
                    }
                }
                else
                {
                    // Re-posted asynchronously to the dispatcher, so changes made from other
                    // threads are applied later, in the order they were posted.
                    this.Dispatcher.BeginInvoke(new OnPropertyChangedHandler(this.OnPropertyChanged), new object[] { e });
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Gets or sets the connected sources collection.
        /// </summary>
        public SourceLookup ConnectedSources
        {
            get
            {
                // The registered default is a single SourceLookup instance shared by every control
                // until a new lookup is assigned.
                return this.GetValue(VideoMultiViewControl.ConnectedSourceProperty) as SourceLookup;
            }

            set
            {
                this.SetValue(VideoMultiViewControl.ConnectedSourceProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the layout mode.
        /// </summary>
        public VideoLayoutMode LayoutMode
        {
            get
            {
                return (VideoLayoutMode)this.GetValue(VideoMultiViewControl.LayoutModeProperty);
            }

            set
            {
                this.SetValue(VideoMultiViewControl.LayoutModeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the title.
        /// </summary>
        public bool ShowTitle
        {
            get
            {
                return (bool)this.GetValue(VideoMultiViewControl.ShowTitleProperty);
            }

            set
            {
                this.SetValue(VideoMultiViewControl.ShowTitleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether NDI has been initialized successfully or not.
        /// </summary>
        public bool NdiInitialized
        {
            get
            {
                return (bool)this.GetValue(VideoMultiViewControl.NdiInitializedProperty);
            }

            set
            {
                this.SetValue(VideoMultiViewControl.NdiInitializedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the video frame rate in frames per second.
        /// </summary>
        public int VideoFrameRate
        {
            get
            {
                return (int)this.GetValue(VideoMultiViewControl.VideoFrameRateProperty);
            }

            set
            {
                this.SetValue(VideoMultiViewControl.VideoFrameRateProperty, value);
            }
        }

        /// <summary>
        /// Executes the command to begin editing a section.
        /// </summary>
        /// <param name="sender">
        /// Unused.
        /// </param>
        /// <param name="e">
        /// Contains the number of the section to edit.
        /// </param>
        private void BeginEditExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter must be the section number as text, for example "2" for Section2. A
            // null or non-numeric value throws before edit mode is entered.
            this.EditSection = int.Parse(e.Parameter as string);
            this.EditMode = true;
        }

        /// <summary>
        /// Executes the command to cancel editing a source.
        /// </summary>
        /// <param name="sender">
        /// Unused.
        /// </param>
        /// <param name="e">
        /// Unused.
        /// </param>
        private void CancelEditExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Leaving edit mode ends the search through OnEditModeChanged. No source is changed.
            this.EditMode = false;
        }

        /// <summary>
        /// Executes the command to select a stream for the section.
        /// </summary>
        /// <param name="sender">
        /// Unused.
        /// </param>
        /// <param name="e">
        /// Contains the <see cref="NewTek.NDI.Source"/> to connect to this section.
        /// </param>
        private void SelectStreamExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // A parameter that is not a Source becomes null, which clears the section just like
            // ClearStream.
            this.SetEditSectionStreamSource(e.Parameter as NewTek.NDI.Source);
        }

        /// <summary>
        /// Executes the command to clear a stream for a section.
        /// </summary>
        /// <param name="sender">
        /// Unused.
        /// </param>
        /// <param name="e">
        /// Unused.
        /// </param>
        private void ClearStreamExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.SetEditSectionStreamSource(null);
        }

        /// <summary>
        /// Sets the NDI source to be display over the edit section.
        /// </summary>
        /// <param name="source">
        /// The <see cref="NewTek.NDI.Source"/> to display in the edit section or null to clear the edit section.
        /// </param>
        private void SetEditSectionStreamSource(NewTek.NDI.Source source)
        {
            // get current lookup
            var streamId = this.ConnectedSources.GetStreamId($"Section{this.EditSection}");
            // Copying enumerates the base dictionary, so the keys are stream ids rather than
            // section names. The current lookup itself is not modified. A section without a
            // "SectionNId" property uses "SectionN" as its stream id.
            var sources = new Dictionary<string, NewTek.NDI.Source>(this.ConnectedSources);

            // set the source stream alias
            if (source != null)
            {
                // This replaces the source for every section that shares this stream id.
                sources[streamId] = source;
            }
            else
            {
                // Removing an id that is not present changes nothing.
                sources.Remove(streamId);
            }

            // turn off edit mode
            this.EditMode = false;

            // Without a "SectionSources" parameter the choice is discarded, and edit mode has
            // already been turned off.
            if (this.Properties.TryGetValue("SectionSources", out ActionParameter parameter))
            {
                // The whole list is written back with one entry per stream id. For example,
                // setting Stage while Crowd is connected writes two entries.
                parameter.SetValue(
                    new AcwVideoSourceList(sources.Select(
                        item => new AcwVideoSource()
                        {
                            Id = item.Key,
                            DeviceName = item.Value.ComputerName,
                            StreamName = item.Value.SourceName
                        })),
                    MenuPropertyAuthorCredentials.User,
                    false);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is in edit mode.
        /// </summary>
        public bool EditMode
        {
            get
            {
                return (bool)this.GetValue(VideoMultiViewControl.EditModeProperty);
            }

            set
            {
                this.SetValue(VideoMultiViewControl.EditModeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the section to edit.
        /// </summary>
        public int EditSection
        {
            get
            {
                return (int)this.GetValue(EditSectionProperty);
            }

            set
            {
                this.SetValue(EditSectionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the stream the user selected during edit mode.
        /// </summary>
        public NewTek.NDI.Source EditSelectedStream
        {
            get
            {
                return (NewTek.NDI.Source)this.GetValue(VideoMultiViewControl.EditSelectedStreamProperty);
            }

            set
            {
                this.SetValue(VideoMultiViewControl.EditSelectedStreamProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the collection of search results.
        /// </summary>
        public ObservableCollection<NdiSourceViewModel> SearchResults
        {
            get
            {
                return (ObservableCollection<NdiSourceViewModel>)this.GetValue(VideoMultiViewControl.SearchResultsProperty);
            }

            set
            {
                this.SetValue(VideoMultiViewControl.SearchResultsProperty, value);
            }
        }

        /// <summary>
        /// Called when edit mode has been changed.
        /// </summary>
        /// <param name="sender">
        /// The instance of <see cref="VideoMultiViewControl"/> whose property was changed.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private static void OnEditModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is VideoMultiViewControl control))
            {
                return;
            }

            // WPF calls this only when the value actually changes, so StartSearch and EndSearch
            // alternate and the handler is never attached twice.
            if ((bool)e.NewValue)
            {
                 control.StartSearch();
            }
            else
            {
                control.EndSearch();
            }
        }

        /// <summary>
        /// Starts the search.
        /// </summary>
        public void StartSearch()
        {
            // SubscribeToFinder is called here whenever a helper exists, and EndSearch undoes it.
            // Results are synced and the change handler is hooked only when a finder exists.
            if (this.ndiHelper == null)
            {
                return;
            }

            this.ndiHelper.SubscribeToFinder();
            if (this.ndiHelper.HasFinderInstance)
            {
                // sync the models
                this.SyncSearchResultsModels();

                // sync the found sources whenever there is a change in the collection
                this.ndiHelper.FoundSources.CollectionChanged += this.FoundSources_CollectionChanged;
            }
        }

        /// <summary>
        /// Called when the list of found sources is modified.
        /// </summary>
        /// <param name="sender">
        /// The instance of the <see cref="IList"/> that was modified.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void FoundSources_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Every change queues a full resync on the dispatcher, because SearchResults is bound
            // to the UI.
            this.Dispatcher.BeginInvoke(new Action(this.SyncSearchResultsModels));
        }

        /// <summary>
        /// Syncs the search results models with the list of available NDI sources.
        /// </summary>
        private void SyncSearchResultsModels()
        {
            // ToArray takes a snapshot, so the found list is not enumerated while it changes.
            this.SearchResults.SyncModels(this.ndiHelper.FoundSources.ToArray(), (source, model) =>
            {
                model.Source = source;
                // Tally is turned off on every model, both new and reused.
                model.ReceiveView.IsTallyEnabled = false;
            });
        }

        /// <summary>
        /// Ends the search.
        /// </summary>
        public void EndSearch()
        {
            // The handler is unhooked before the finder is released. Removing a handler that was
            // never added has no effect.
            if (this.ndiHelper == null)
            {
                return;
            }

            this.ndiHelper.FoundSources.CollectionChanged -= this.FoundSources_CollectionChanged;
            this.ndiHelper.UnsubscribeFromFinder();
        }

        /// <summary>
        /// Called when the NDI helper has disposed of the finder instance.
        /// </summary>
        /// <param name="sender">
        /// Unused.
        /// </param>
        /// <param name="args">
        /// Unused.
        /// </param>
        private void NdiHelper_NdiFinderDisposed(object sender, EventArgs args)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                // check that the collection was not reinitialized immediately after disposal.
                if (this.ndiHelper != null && !this.ndiHelper.HasFinderInstance)
                {
                    this.SearchResults.DisposeAndClear();
                }
            });
        }

        /// <summary>
        /// Called when the CPU poll timer ticks.
        /// </summary>
        /// <param name="sender">
        /// Unused.
        /// </param>
        /// <param name="args">
        /// Unused.
        /// </param>
        private void CpuPollTimer_Tick(object sender, EventArgs args)
        {
            // Refreshed every two seconds. Until the first tick, the registered default of 30
            // applies.
            this.VideoFrameRate = this.ndiHelper.GetTargetFrameRate();
        }
    }
}
