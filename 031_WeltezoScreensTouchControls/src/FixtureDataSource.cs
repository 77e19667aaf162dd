/*
 * Keeps a filtered, sorted list of fixture handles for one channel-grid view, plus the list of
 * fixture models offered as a type filter. A full fill runs UpdateFixtures, which picks source
 * handles by CurrentViewSource, optionally drops cells, stores them in PreFilteredFixtures and
 * rebuilds fixtureModels. It then queues ApplyFilters, which narrows by type id and search tokens
 * and, for live-state views, runs each fixture through a pooled FixtureFilter. SetFixtureHandles
 * finally sorts the result and raises FixtureHandlesUpdated. Property setters and controller
 * events request only the step they need through WorkQueue: a refill, a re-filter, an in-place
 * re-sort or a re-check of the per-fixture filters. BeginCache and EndCache bracket batches so
 * that a requested refill runs once at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Weltezo.General.Utilities;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Editor;
using Weltezo.Acw;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Screens.Touch.Controls.PatchDisplay;
using Weltezo.Acw.Titan;
using System.Windows.Input;
using System.Text.RegularExpressions;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Dispose detaches every controller subscription and disposes the pooled per-fixture filters,
    /// so those outside objects no longer call back into this instance.
    /// </summary>
    public class FixtureDataSource : IDisposable
    {
        /// <summary>
        /// Every asynchronous step is handed to this queue under its WorkAction key rather than run
        /// inline. Dispose disposes it before anything else.
        /// </summary>
        private readonly InvokeQueue WorkQueue = new InvokeQueue();

        /// <summary>
        /// Starts at the enum's zero value; the setter refills only when a different view is
        /// assigned.
        /// </summary>
        private DataSourceView currentViewSource = default(DataSourceView);
        /// <summary>
        /// Zero means no type filter: ApplyFilters skips the type test and SyncFixtureTypeFilters
        /// resolves no model for id 0.
        /// </summary>
        private int selectedFixtureTypeId;
        private ChannelGridSortMode sortMode = ChannelGridSortMode.UserNumber;

        /// <summary>
        /// When false, UpdateFixtures drops fixtures whose SuperId is above zero.
        /// </summary>
        private bool includeCells = true;
        /// <summary>
        /// Selects which set UpdateLiveCues rebuilds and FilterFixture reads: playback ids when
        /// true, cue ids when false.
        /// </summary>
        private bool showTrackedLevels = true;

        /// <summary>
        /// Final sorted list. SetFixtureHandles replaces it with a new list, while ReSort sorts it
        /// in place.
        /// </summary>
        private List<FixtureHandle> fixtureHandles = new List<FixtureHandle>();
        private List<AcwFixtureModelInformation> fixtureModels = new List<AcwFixtureModelInformation>();
        /// <summary>
        /// These four delegates are created once in the parameterless constructor, so each queue
        /// call passes the same instance instead of a new method-group delegate.
        /// </summary>
        private readonly Action UpdateFixturesDelegate = null;
        private readonly Action ApplyFiltersDelegate = null;
        private readonly Action ReSortDelegate = null;
        private readonly Action RefreshFilterDelegate = null;

        private FixtureController fixtures;
        private EditorController editor;
        private HandleController handles;
        private PlaybackController playbacks;

        /// <summary>
        /// These two flags record whether the playback and connected-playback handlers are
        /// currently attached. Their setters keep each flag and its subscriptions in step.
        /// </summary>
        private bool monitorPlaybackChanges = default(bool);
        private bool monitorConnectedPlayback = default(bool);

        private GroupController groups;

        /// <summary>
        /// The other constructor chains here, so the delegates exist before its FillAsync call
        /// queues one of them.
        /// </summary>
        public FixtureDataSource()
            : base()
        {
            UpdateFixturesDelegate = UpdateFixtures;
            ApplyFiltersDelegate = ApplyFilters;
            ReSortDelegate = ReSort;
            RefreshFilterDelegate = RefreshFilter;
        }

        /// <summary>
        /// Each controller is attached with fill set to false, and one FillAsync at the end
        /// replaces separate refills. Handles never fills, and Groups is not set here.
        /// </summary>
        public FixtureDataSource(FixtureController fixtures, EditorController editor, HandleController handles, PlaybackController playbacks)
            : this()
        {
            SetFixtureController(fixtures, false);
            SetEditorController(editor, false);
            Handles = handles;
            SetPlaybackController(playbacks, false);
            FillAsync();
        }

        /// <summary>
        /// UpdateHandleFilter(null) counts zero items and so disposes and clears the whole pool,
        /// which deregisters each filter from its handle and dimmer info.
        /// </summary>
        public virtual void Dispose()
        {
            WorkQueue.Dispose();

            UpdateHandleFilter(null);

            // Passing fill as false detaches handlers without queuing work. The playback setter
            // also turns both monitors off while the old controller is still assigned.
            SetFixtureController(null, false);
            SetEditorController(null, false);
            SetPlaybackController(null, false);

            Handles = null;
        }

        /// <summary>
        /// Changing the view refills from scratch, because the view decides which handles
        /// UpdateFixtures starts from.
        /// </summary>
        public DataSourceView CurrentViewSource
        {
            get { return currentViewSource; }
            set
            {
                if (currentViewSource != value)
                {
                    currentViewSource = value;
                    FillAsync();
                }
            }
        }

        /// <summary>
        /// A new type id only re-runs ApplyFilters over the existing PreFilteredFixtures; the
        /// source list is not re-read.
        /// </summary>
        public int SelectedFixtureTypeId
        {
            get { return selectedFixtureTypeId; }
            set
            {
                if (value != selectedFixtureTypeId)
                {
                    selectedFixtureTypeId = value;
                    UpdateFiltersAsync();
                }
            }
        }

        /// <summary>
        /// Only the order changes, so the current list is re-sorted in place instead of being
        /// rebuilt.
        /// </summary>
        public ChannelGridSortMode SortMode
        {
            get { return sortMode; }
            set
            {
                if (sortMode != value)
                {
                    sortMode = value;
                    ReSortAsync();
                }
            }
        }

        /// <summary>
        /// Cells are removed in UpdateFixtures, so a change here needs a full refill.
        /// </summary>
        public bool IncludeCells
        {
            get { return includeCells; }
            set
            {
                if (value != includeCells)
                {
                    includeCells = value;
                    FillAsync();
                }
            }
        }

        /// <summary>
        /// UpdateLiveCues runs at once so the set matching the new mode exists before
        /// RefreshFilter, which also runs directly here rather than through the queue, re-evaluates
        /// the live views.
        /// </summary>
        public bool ShowTrackedLevels
        {
            get { return showTrackedLevels; }
            set
            {
                if (value != showTrackedLevels)
                {
                    showTrackedLevels = value;
                    UpdateLiveCues();
                    if (CurrentViewSource == DataSourceView.LiveCues || CurrentViewSource == DataSourceView.ConnectedCue)
                        RefreshFilter();
                }
            }
        }

        /// <summary>
        /// AsReadOnly wraps the list object current at call time. A wrapper taken earlier keeps
        /// showing the replaced list after SetFixtureHandles, but it does see ReSort's in-place
        /// changes.
        /// </summary>
        public IList<FixtureHandle> FixtureHandles { get { return fixtureHandles.AsReadOnly(); } }
        public event EventHandler FixtureHandlesUpdated;
        /// <summary>
        /// FixtureHandlesUpdated is raised after every list replacement and every in-place re-sort.
        /// </summary>
        protected void RaiseFixtureHandlesUpdated()
        {
            if (FixtureHandlesUpdated != null)
                FixtureHandlesUpdated(this, EventArgs.Empty);
        }

        public IList<AcwFixtureModelInformation> FixtureModels { get { return fixtureModels.AsReadOnly(); } }
        public event EventHandler FixtureTypesUpdated;
        /// <summary>
        /// FixtureTypesUpdated is raised each time SyncFixtureTypeFilters rebuilds fixtureModels.
        /// </summary>
        protected void RaiseFixtureTypesUpdated()
        {
            if (FixtureTypesUpdated != null)
                FixtureTypesUpdated(this, EventArgs.Empty);
        }

        public FixtureController Fixtures
        {
            get { return fixtures; }
            set { SetFixtureController(value, true); }
        }

        /// <summary>
        /// Moves the five fixture-event subscriptions from the old controller to the new one. A
        /// refill is queued only when fill is true and the new controller is not null; assigning
        /// null leaves the current lists as they are.
        /// </summary>
        protected void SetFixtureController(FixtureController value, bool fill)
        {
            if (fixtures != value)
            {
                if (fixtures != null)
                {
                    Fixtures.ProgrammerFixturesChanged -= Fixtures_ProgrammerFixturesChanged;
                    Fixtures.FixtureDeleted -= Fixtures_PatchedFixturesChanged;
                    Fixtures.FixturesPatched -= Fixtures_PatchedFixturesChanged;
                    Fixtures.FixtureContaminated -= Fixtures_FixturesContaminated;
                    Fixtures.FixtureRepatched -= Fixtures_FixtureRepatched;
                }

                fixtures = value;

                if (fixtures != null)
                {
                    Fixtures.FixturesPatched += Fixtures_PatchedFixturesChanged;
                    Fixtures.FixtureDeleted += Fixtures_PatchedFixturesChanged;
                    Fixtures.ProgrammerFixturesChanged += Fixtures_ProgrammerFixturesChanged;
                    Fixtures.FixtureContaminated += Fixtures_FixturesContaminated;
                    Fixtures.FixtureRepatched += Fixtures_FixtureRepatched;

                    if (fill)
                        FillAsync();
                }
            }
        }

        public EditorController Editor
        {
            get { return editor; }
            set { SetEditorController(value, true); }
        }

        /// <summary>
        /// Moves the two context-selection subscriptions to the new editor, which the Programmer
        /// and Selected views read their fixtures from.
        /// </summary>
        protected void SetEditorController(EditorController value, bool fill)
        {
            if (editor != value)
            {
                if (editor != null)
                {
                    Editor.SelectionManager.ContextProgrammerSelection.ContextSelectionChanged -= ContextProgrammerSelection_ContextSelectionChanged;
                    Editor.SelectionManager.ContextProgrammerSelection.SelectionChanged -= ContextProgrammerSelection_SelectionChanged;
                }

                editor = value;

                if (editor != null)
                {
                    editor.SelectionManager.ContextProgrammerSelection.ContextSelectionChanged += ContextProgrammerSelection_ContextSelectionChanged;
                    editor.SelectionManager.ContextProgrammerSelection.SelectionChanged += ContextProgrammerSelection_SelectionChanged;

                    if (fill)
                        FillAsync();
                }
            }
        }

        /// <summary>
        /// Only HandlesReset is observed, and it forces a full refill. Assigning the controller
        /// does not fill by itself.
        /// </summary>
        public HandleController Handles
        {
            get { return handles; }
            set
            {
                if (handles != value)
                {
                    if (handles != null)
                    {
                        handles.HandlesReset -= OnHandlesReset;
                    }

                    handles = value;

                    if (handles != null)
                    {
                        handles.HandlesReset += OnHandlesReset;
                    }
                }
            }
        }

        public PlaybackController Playbacks
        {
            get { return playbacks; }
            set { SetPlaybackController(value, true); }
        }

        /// <summary>
        /// Both monitors are switched off before the swap, while Playbacks still holds the old
        /// controller; the monitor setters do nothing once Playbacks is null. Monitoring is
        /// switched back on only by ApplyFilters, which the queued filter update reaches in the two
        /// live views.
        /// </summary>
        protected void SetPlaybackController(PlaybackController value, bool fill)
        {
            if (value != playbacks)
            {
                MonitorPlaybackChanges = false;
                MonitorConnectedPlayback = false;

                playbacks = value;

                if (fill && Playbacks != null)
                {
                    if (CurrentViewSource == DataSourceView.LiveCues || CurrentViewSource == DataSourceView.ConnectedCue)
                        UpdateFiltersAsync();
                }
            }
        }


        /// <summary>
        /// Has no effect while Playbacks is null, and the flag then keeps its old value. Switching
        /// on attaches the four playback events and rebuilds the live sets at once, so the filters
        /// see current data.
        /// </summary>
        protected bool MonitorPlaybackChanges
        {
            get { return monitorPlaybackChanges; }
            set
            {
                if (Playbacks != null && value != monitorPlaybackChanges)
                {
                    monitorPlaybackChanges = value;
                    if (value)
                    {
                        Playbacks.PlaybackActivated += Playbacks_PlaybackActivated;
                        Playbacks.PlaybackDeactivated += Playbacks_PlaybackDeactivated;
                        Playbacks.PlaybackDeleted += Playbacks_PlaybackDeleted;
                        Playbacks.LiveCueChanged += Playbacks_LiveCueChanged;
                        UpdateLiveCues();
                    }
                    else
                    {
                        Playbacks.PlaybackActivated -= Playbacks_PlaybackActivated;
                        Playbacks.PlaybackDeactivated -= Playbacks_PlaybackDeactivated;
                        Playbacks.PlaybackDeleted -= Playbacks_PlaybackDeleted;
                        Playbacks.LiveCueChanged -= Playbacks_LiveCueChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Switching on subscribes and then calls the handler directly to pick up the handle
        /// already connected. Switching off clears ConnectedPlayback, which also drops its info
        /// subscription.
        /// </summary>
        protected bool MonitorConnectedPlayback
        {
            get { return monitorConnectedPlayback; }
            set
            {
                if (Playbacks != null && value != monitorConnectedPlayback)
                {
                    monitorConnectedPlayback = value;
                    if (value)
                    {
                        Playbacks.ConnectedPlaybackController.ConnectedHandleChanged += ConnectedPlaybackController_ConnectedHandleChanged;
                        ConnectedPlaybackController_ConnectedHandleChanged(this, EventArgs.Empty);
                    }
                    else
                    {
                        Playbacks.ConnectedPlaybackController.ConnectedHandleChanged -= ConnectedPlaybackController_ConnectedHandleChanged;
                        ConnectedPlayback = null;
                    }
                }
            }
        }

        public GroupController Groups
        {
            get { return groups; }
            set
            {
                if (groups != value)
                    groups = value;
            }
        }

        /// <summary>
        /// Each handler below acts only when the current view or sort mode depends on the change it
        /// reports.
        /// </summary>
        private void Fixtures_ProgrammerFixturesChanged(object sender, FixtureSelectionChangedEventArgs e)
        {
            if (CurrentViewSource == DataSourceView.Programmer)
                FillAsync();
        }

        private void Fixtures_PatchedFixturesChanged(object sender, EventArgs e)
        {
            if (CurrentViewSource == DataSourceView.All)
                FillAsync();
        }

        private void Fixtures_FixturesContaminated(object sender, Weltezo.Titan.Controllers.Handles.EventArgs<int> e)
        {
            if (CurrentViewSource == DataSourceView.All)
                FillAsync();
        }

        /// <summary>
        /// A repatch can change DMX addresses, so only the DMX sort order needs refreshing.
        /// </summary>
        private void Fixtures_FixtureRepatched(object sender, FixtureRepatchedEventArgs e)
        {
            if (SortMode == ChannelGridSortMode.DmxAddress)
                ReSortAsync();
        }

        /// <summary>
        /// In the Selected view the list itself changes and is refilled. Otherwise only a
        /// last-selected ordering needs updating.
        /// </summary>
        private void ContextProgrammerSelection_SelectionChanged(object sender, FixtureSelectionChangedEventArgs e)
        {
            if (CurrentViewSource == DataSourceView.Selected)
                FillAsync();
            else if (SortMode == ChannelGridSortMode.LastSelected)
                ReSortAsync();
        }

        /// <summary>
        /// Both the Selected and Programmer views draw on the editor's context selection, so either
        /// one refills.
        /// </summary>
        private void ContextProgrammerSelection_ContextSelectionChanged(object sender, EventArgs e)
        {
            if (CurrentViewSource == DataSourceView.Selected || CurrentViewSource == DataSourceView.Programmer)
                FillAsync();
        }

        private void OnHandlesReset(object sender, EventArgs e)
        {
            FillAsync();
        }

        /// <summary>
        /// The four playback handlers rebuild the live sets synchronously and then queue a re-check
        /// of the existing per-fixture filters; no refill is needed.
        /// </summary>
        private void Playbacks_PlaybackActivated(object sender, PlaybackHandleEventArgs e)
        {
            UpdateLiveCues();
            RefreshFilterAsync();
        }

        private void Playbacks_PlaybackDeactivated(object sender, PlaybackHandleEventArgs e)
        {
            UpdateLiveCues();
            RefreshFilterAsync();
        }

        private void Playbacks_PlaybackDeleted(object sender, Weltezo.Titan.Controllers.Handles.EventArgs<int> e)
        {
            UpdateLiveCues();
            RefreshFilterAsync();
        }

        private void Playbacks_LiveCueChanged(object sender, EventArgs e)
        {
            UpdateLiveCues();
            RefreshFilterAsync();
        }

        /// <summary>
        /// A connected handle that is not a SteppedPlaybackHandle becomes null here.
        /// </summary>
        private void ConnectedPlaybackController_ConnectedHandleChanged(object sender, EventArgs e)
        {
            ConnectedPlayback = Playbacks.ConnectedPlaybackController.ConnectedHandle as SteppedPlaybackHandle;
        }

        /// <summary>
        /// cachingFill counts nested BeginCache calls. willFill remembers a fill requested while it
        /// was above zero.
        /// </summary>
        private int cachingFill;
        private bool willFill;

        /// <summary>
        /// Moves the LivePlaybackInfoUpdated subscription to the new handle, then calls the handler
        /// with null arguments so the new handle's cue state is compared at once.
        /// </summary>
        public PlaybackHandle ConnectedPlayback
        {
            get { return connectedPlayback; }
            set
            {
                if (value != connectedPlayback)
                {
                    if (connectedPlayback != null && connectedPlayback.Info != null)
                        connectedPlayback.Info.LivePlaybackInfoUpdated -= ConnectedPlaybackInfo_LivePlaybackInfoUpdated;

                    connectedPlayback = value;

                    if (connectedPlayback != null && connectedPlayback.Info != null)
                        connectedPlayback.Info.LivePlaybackInfoUpdated += ConnectedPlaybackInfo_LivePlaybackInfoUpdated;

                    ConnectedPlaybackInfo_LivePlaybackInfoUpdated(this, null);
                }
            }
        }

        /// <summary>
        /// Only the live cue id and the count of active cues are compared with the last values
        /// seen. For example, going from cue 5 with 2 active to cue 6 with 2 active triggers a
        /// rebuild, while an unchanged 5 and 2 does nothing. A missing handle or info counts as 0
        /// and 0.
        /// </summary>
        private void ConnectedPlaybackInfo_LivePlaybackInfoUpdated(object sender, Weltezo.Titan.Controllers.Handles.EventArgs<bool> e)
        {
            int liveCueId = 0;
            int activeCueCount = 0;
            if (ConnectedPlayback != null && ConnectedPlayback.Info != null && ConnectedPlayback.Info.LivePlaybackInfo != null)
            {
                liveCueId = ConnectedPlayback.Info.LivePlaybackInfo.LiveCue;
                activeCueCount = ConnectedPlayback.Info.LivePlaybackInfo.ActiveCues.Count();
            }

            if (liveCueId != connectedLiveCueId || activeCueCount != connectedActiveCueCount)
            {
                UpdateLiveCues();
                RefreshFilterAsync();
            }

            connectedLiveCueId = liveCueId;
            connectedActiveCueCount = activeCueCount;
        }

        /// <summary>
        /// Calls nest: only the EndCache that brings the counter back to zero can release the
        /// deferred fill.
        /// </summary>
        public void BeginCache()
        {
            Interlocked.Increment(ref cachingFill);
        }

        /// <summary>
        /// Example: two BeginCache calls, then a view change sets willFill. The first EndCache
        /// leaves the count at 1 and does nothing; the second reaches 0 and runs one FillAsync.
        /// </summary>
        public void EndCache()
        {
            Interlocked.Decrement(ref cachingFill);
            if (cachingFill == 0 && willFill)
            {
                willFill = false;
                FillAsync();
            }
        }

        /// <summary>
        /// Only fills are remembered while caching. The three other *Async methods below simply
        /// drop requests made during caching.
        /// </summary>
        protected void FillAsync()
        {
            if (cachingFill > 0) { willFill = true; return; }

            WorkQueue.UniqueInvoke((int)WorkAction.UpdateFixtures, UpdateFixturesDelegate);
        }

        protected void UpdateFiltersAsync()
        {
            if (cachingFill <= 0)
                WorkQueue.UniqueInvoke((int)WorkAction.UpdateFixtureFilters, ApplyFiltersDelegate);
        }

        protected void ReSortAsync()
        {
            if (cachingFill <= 0)
                WorkQueue.UniqueInvoke((int)WorkAction.ReSort, ReSortDelegate);
        }

        protected void RefreshFilterAsync()
        {
            if(cachingFill <= 0)
                WorkQueue.UniqueInvoke((int)WorkAction.RefreshFilter, RefreshFilterDelegate);
        }

        /// <summary>
        /// In the ConnectedCue view only the connected playback counts; in other views every live
        /// playback from the controller counts, or none when no controller is set. Only the set for
        /// the current ShowTrackedLevels mode is rebuilt, and the other keeps its earlier contents.
        /// </summary>
        private void UpdateLiveCues()
        {
            IEnumerable<PlaybackHandle> livePlaybackHandles;
            if (CurrentViewSource == DataSourceView.ConnectedCue)
                livePlaybackHandles = ConnectedPlayback.ToEnumerable();
            else
                livePlaybackHandles = Playbacks?.GetAllLivePlaybackHandles() ?? Enumerable.Empty<PlaybackHandle>();

            if (ShowTrackedLevels)
                livePlaybacks = new HashSet<int>(
                    from handle in livePlaybackHandles where handle != null select handle.PlaybackId
                    );
            else
                liveCues = new HashSet<int>(
                    livePlaybackHandles.SelectMany((handle => {
                        if (handle != null)
                        {
                            var info = handle.Info;
                            if (info != null)
                            {
                                // A memory handle contributes only the first key of its CuesInfo;
                                // other handles contribute their active cue ids.
                                if (handle is MemoryHandle) {
                                    return info.CuesInfo.Keys.Take(1);
                                }
                                else {
                                    var livePlaybackInfo = info.LivePlaybackInfo;
                                    if (livePlaybackInfo != null) {
                                        return livePlaybackInfo.ActiveCues;
                                    }
                                }
                            }
                        }
                        return Enumerable.Empty<int>();
                    })
                ));
        }

        /// <summary>
        /// Returns without touching the lists when no fixture controller is set, or when an
        /// editor-based view has no editor, so the previous result stays shown.
        /// </summary>
        private void UpdateFixtures()
        {
            if (Fixtures == null)
                return;

            IEnumerable<FixtureHandle> handles = null;

            switch (CurrentViewSource)
            {
                // The live-state views start from every fixture, including layers.
                // UpdateHandleFilter narrows them later by dimmer state.
                case DataSourceView.All:
                case DataSourceView.Stage:
                case DataSourceView.LiveCues:
                case DataSourceView.ConnectedCue:
                case DataSourceView.Frozen:
                case DataSourceView.Mastered:
                    handles = Fixtures.GetAllFixtureHandles(includeLayers: true);
                    break;

                case DataSourceView.Programmer:
                    if (Editor == null)
                        return;

                    handles = Editor.ProgrammerFixtures;
                    break;

                case DataSourceView.Selected:
                    if (Editor == null)
                        return;

                    handles = Editor.SelectionManager.ContextProgrammerSelection.SelectedFixtures;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("Unknown DataSourceView");
            }

            // A missing info chain counts as SuperId 0, so such fixtures are kept.
            if (!IncludeCells)
                handles = handles.Where((fix) => (fix.Info?.FixtureInfo?.SuperId ?? 0) <= 0); // cells are the only fixtures with SuperId

            PreFilteredFixtures.Clear();
            PreFilteredFixtures.AddRange(handles);

            // The model list is rebuilt from the unfiltered set, so the type choices do not shrink
            // when a type or search filter is applied.
            SyncFixtureTypeFilters();

            UpdateFiltersAsync();
        }

        /// <summary>
        /// The first entry is always AllTypesInfo. Example: model ids 7, 3, 7 with 12 selected give
        /// ids 3, 7, 12 in ascending order. The selected id is added even when no fixture uses it,
        /// and the lambda returns null for id 0 or ids missing from FixtureModels.
        /// </summary>
        protected void SyncFixtureTypeFilters()
        {
            fixtureModels.Clear();
            fixtureModels.Add(FixtureTypeViewModel.AllTypesInfo);
            fixtureModels.AddRange(
                PreFilteredFixtures
                    .Select((fix) => fix?.Info?.FixtureInfo?.FixtureModelModeId.ModelId ?? 0)
                    .Concat(new[] { SelectedFixtureTypeId })
                    .Distinct()
                    .OrderBy((typeId) => typeId)
                    .SelectNotNull((modelId) => {
                        AcwFixtureModelInformation model = null;
                        if (modelId != 0 && Fixtures != null && Fixtures.FixtureModels.TryGetValue(modelId, out model))
                            return model;
                        return null;
                    })
                );
            RaiseFixtureTypesUpdated();
        }

        /// <summary>
        /// Filters are lazy queries here. They are first enumerated in UpdateHandleFilter for
        /// live-state views, or otherwise in SetFixtureHandles.
        /// </summary>
        private void ApplyFilters() {
            IEnumerable<FixtureHandle> filteredFixtures = PreFilteredFixtures;

            if (SelectedFixtureTypeId != 0) {
                filteredFixtures = filteredFixtures.Where((fix) => fix.Info.ModelId == SelectedFixtureTypeId);
            }

            filteredFixtures = FilterBySearchString(filteredFixtures);

            // ApplyFilters is the only place that switches monitoring on. Turning
            // MonitorPlaybackChanges on rebuilds the live sets before UpdateHandleFilter evaluates
            // against them.
            switch (CurrentViewSource) {
                case DataSourceView.Stage:
                case DataSourceView.Frozen:
                case DataSourceView.Mastered:
                    MonitorPlaybackChanges = false;
                    MonitorConnectedPlayback = false;
                    filteredFixtures = UpdateHandleFilter(filteredFixtures);
                    break;

                case DataSourceView.LiveCues:
                    MonitorPlaybackChanges = true;
                    MonitorConnectedPlayback = false;
                    filteredFixtures = UpdateHandleFilter(filteredFixtures);
                    break;

                case DataSourceView.ConnectedCue:
                    MonitorPlaybackChanges = false;
                    MonitorConnectedPlayback = true;
                    filteredFixtures = UpdateHandleFilter(filteredFixtures);
                    break;

                // Views that do not depend on dimmer state dispose the filter pool and pass their
                // list through unchanged.
                default:
                    MonitorPlaybackChanges = false;
                    MonitorConnectedPlayback = false;

                    UpdateHandleFilter(null);
                    break;
            }

            SetFixtureHandles(filteredFixtures);
        }

        /// <summary>
        /// ToList materialises the lazy query, so each filter runs once per update.
        /// </summary>
        private void SetFixtureHandles(IEnumerable<FixtureHandle> handles)
        {
            fixtureHandles = Sort(handles).ToList();
            RaiseFixtureHandlesUpdated();
        }

        /// <summary>
        /// Unknown sort modes fall back to user number. LastSelected puts the most recently
        /// selected handle first. OrderBy keeps equal keys in input order.
        /// </summary>
        private IEnumerable<FixtureHandle> Sort(IEnumerable<FixtureHandle> items)
        {
            switch (SortMode)
            {
                default:
                case ChannelGridSortMode.UserNumber:
                    return items.OrderBy((h) => h.UserNumber);

                case ChannelGridSortMode.LastSelected:
                    return items.OrderByDescending((h) => h.LastSelectedTime);

                case ChannelGridSortMode.DmxAddress:
                    return items.OrderBy((h) => h.Info.FixtureInfo.DmxAddress);
            }
        }

        /// <summary>
        /// Re-sorts the existing list with the same keys as Sort but in place. List.Sort is not
        /// stable, so handles with equal keys can swap.
        /// </summary>
        private void ReSort()
        {
            switch (SortMode)
            {
                default:
                case ChannelGridSortMode.UserNumber:
                    fixtureHandles.Sort((a, b) => a.UserNumber.CompareTo(b.UserNumber));
                    break;

                case ChannelGridSortMode.LastSelected:
                    fixtureHandles.Sort((a, b) => b.LastSelectedTime.CompareTo(a.LastSelectedTime));
                    break;

                case ChannelGridSortMode.DmxAddress:
                    fixtureHandles.Sort((a, b) => a.Info.FixtureInfo.DmxAddress.CompareTo(b.Info.FixtureInfo.DmxAddress));
                    break;
            }

            RaiseFixtureHandlesUpdated();
        }

        /// <summary>
        /// A pool of FixtureFilter objects reused by position, so unchanged positions keep their
        /// registrations between updates.
        /// </summary>
        private List<FixtureFilter> handleFilter = new List<FixtureFilter>();

        /// <summary>
        /// Slot i is reassigned to the i-th fixture; assigning the handle a slot already holds
        /// changes nothing. Example: with 5 pooled filters and 3 fixtures, slots 0 to 2 are
        /// reassigned and slots 4 then 3 are removed and disposed. A null or empty input disposes
        /// and clears the whole pool.
        /// </summary>
        private IEnumerable<FixtureHandle> UpdateHandleFilter(IEnumerable<FixtureHandle> fixtures)
        {
            int itemCount = 0;

            if (fixtures != null)
                foreach (var fixtureHandle in fixtures)
                {
                    FixtureFilter item = null;
                    if (itemCount >= handleFilter.Count)
                    {
                        item = new FixtureFilter(this);
                        handleFilter.Add(item);
                    }
                    else
                        item = handleFilter[itemCount];

                    item.FixtureHandle = fixtureHandle;
                    itemCount++;
                }

            if (itemCount > 0)
            {
                while (handleFilter.Count > itemCount)
                {
                    var lastIndex = handleFilter.Count - 1;
                    var item = handleFilter[lastIndex];
                    handleFilter.RemoveAt(lastIndex);
                    item.Dispose();
                }
            }
            else
            {
                handleFilter.DisposeAndClear();
            }

            // The returned query calls RefreshFilter on each enumeration, storing every filter's
            // visibility as it goes.
            return handleFilter.Where(item => item.RefreshFilter()).Select(item => item.FixtureHandle);
        }

        /// <summary>
        /// Re-evaluates the current pool against fresh dimmer and live-cue state without re-reading
        /// sources, type filters or search filters.
        /// </summary>
        private void RefreshFilter()
        {
            SetFixtureHandles(handleFilter.Where(item => item.RefreshFilter()).Select(item => item.FixtureHandle));
        }

        /// <summary>
        /// Returns false when the handle, its info, the dimmer info or its control info is missing,
        /// and for views not listed below.
        /// </summary>
        protected bool FilterFixture(FixtureHandle fixture, FixtureControlStateInfo dimmerInfo)
        {
            if (fixture != null && fixture.Info != null && dimmerInfo != null && dimmerInfo.ControlInfo != null)
            {
                switch (CurrentViewSource)
                {
                    case DataSourceView.Stage:
                        return (fixture.Info.FixtureInfo.Intensity > 0) || dimmerInfo.ControlInfo.HasLiveShape();

                    case DataSourceView.Frozen:
                        return dimmerInfo.ControlInfo.Frozen;

                    case DataSourceView.Mastered:
                        return false;

                    case DataSourceView.LiveCues:
                    case DataSourceView.ConnectedCue:
                        // In tracked mode a dimmer counts when its active playback is live;
                        // otherwise it counts when its active cue is live. A set not yet built
                        // yields false.
                        if (ShowTrackedLevels)
                        {
                            if (dimmerInfo.ControlInfo.ProgrammerLevel.RangeValue.ScaledValue == 0f // ignore tracked levels that are effectively at 0
                                && dimmerInfo.ControlInfo.Tracking == AcwTrackingType.Track)
                            {
                                return false;
                            }
                            return livePlaybacks?.Contains(dimmerInfo.ControlInfo.ActivePlayback) ?? false;
                        }
                        return liveCues?.Contains(dimmerInfo.ControlInfo.ActiveCue) ?? false;
                }
            }
            return false;
        }

        private string searchString = String.Empty;

        /// <summary>
        /// A new search string only re-runs ApplyFilters over PreFilteredFixtures.
        /// </summary>
        public string SearchString
        {
            get { return searchString; }
            set
            {
                if (value != searchString)
                {
                    searchString = value;
                    UpdateFiltersAsync();
                }
            }
        }

        /// <summary>
        /// Splits the search into whitespace-separated tokens; quoted text may contain spaces. The
        /// if: and group: prefixes are tried before plain words. Example: group:"Front wash" 12
        /// if:3 gives group Front wash, default 12 and if 3. A bare if: with nothing after it
        /// becomes a default token.
        /// </summary>
        private Regex searchStringRegex = new Regex("if:(?:\"(?<if>[^\"]*)\"|(?<if>[^ \\f\\n\\r\\t\\v]+))" +
                                                                 "|group:(?:\"(?<group>[^\"]*)\"|(?<group>[^ \\f\\n\\r\\t\\v]+))" +
                                                                 "|\"(?<default>[^\"]*)\"|(?<default>[^ \\f\\n\\r\\t\\v]+)",
                                                                 RegexOptions.Compiled);
        /// <summary>
        /// Both sets stay null until UpdateLiveCues first builds them.
        /// </summary>
        private HashSet<int> liveCues;
        private HashSet<int> livePlaybacks;
        /// <summary>
        /// The last live cue id and active cue count seen on the connected playback, compared on
        /// each info update.
        /// </summary>
        private int connectedLiveCueId;
        private int connectedActiveCueCount;
        private PlaybackHandle connectedPlayback;
        /// <summary>
        /// Output of UpdateFixtures and input to every ApplyFilters run.
        /// </summary>
        private List<FixtureHandle> PreFilteredFixtures = new List<FixtureHandle>();

        /// <summary>
        /// Each token narrows the previous result further, so all tokens must match. A default
        /// token matches description text ignoring case, or digits inside the user number; for
        /// example, 12 matches fixtures 12, 112 and 120. defaultGroup is declared inside the loop,
        /// so each deferred lambda keeps its own token.
        /// </summary>
        private IEnumerable<FixtureHandle> FilterBySearchString(IEnumerable<FixtureHandle> handles)
        {
            var results = handles;
            if (!String.IsNullOrWhiteSpace(SearchString))
            {
                foreach (var match in searchStringRegex.Matches(SearchString).OfType<Match>())
                {
                    Group defaultGroup = match.Groups["default"];
                    if (defaultGroup.Success)
                    {
                        results = results.Where((FixtureHandle handle) => {
                            return handle.GetDescription(true).IndexOf(defaultGroup.Value, StringComparison.InvariantCultureIgnoreCase) >= 0 || handle.UserNumber.ToString().Contains(defaultGroup.Value);
                        });
                    }

                    // if: tokens are ignored while no playback controller is set, and group:
                    // tokens while no group controller is set.
                    if (Playbacks != null)
                    {
                        Group ifGroup = match.Groups["if"];
                        if (ifGroup.Success)
                        {
                            var cues = Enumerable.Empty<PlaybackCueInformation>();
                            foreach (var handle in Playbacks.GetAllPlaybackHandles())
                            {
                                if (handle is MemoryHandle || handle is ChaseHandle || handle is CueListHandle)
                                {
                                    if (handle.Info != null)
                                    {
                                        // A memory, chase or cue-list playback whose description
                                        // or number matches contributes all of its cues; otherwise
                                        // only its matching cues count. Cue numbers are formatted
                                        // with the invariant culture, so 1.5 is matched as 1.5 in
                                        // any locale.
                                        if (handle.GetDescription(true).IndexOf(ifGroup.Value, StringComparison.InvariantCultureIgnoreCase) >= 0 || handle.UserNumber.ToString().Contains(ifGroup.Value)) {
                                            cues = cues.Concat(handle.Info.Cues);
                                        }
                                        else {
                                            cues = cues.Concat(handle.Info.Cues.Where(cue => cue.GetDescription().IndexOf(ifGroup.Value, StringComparison.InvariantCultureIgnoreCase) >= 0 || cue.CueNumber.ToString(System.Globalization.CultureInfo.InvariantCulture).Contains(ifGroup.Value)));
                                        }
                                    }
                                }
                            }
                            var fixtureIds = cues.SelectMany((cue) => cue.FixturesInThisCue).Select((location) => location.Id).Distinct();
                            // The join keeps fixtures whose TitanId is among the collected fixture
                            // ids. Those ids are distinct, so each matching fixture appears once,
                            // in the earlier order.
                            results = results.Join(fixtureIds, (fixture) => fixture.TitanId, (id) => id, (fixture, id) => fixture);
                        }
                    }

                    if (Groups != null)
                    {
                        Group groupGroup = match.Groups["group"];
                        if (groupGroup.Success)
                        {
                            var fixtureIds = Groups.GetAllGroupHandles()
                                            .Where((handle) => handle.GetDescription(true).IndexOf(groupGroup.Value, StringComparison.InvariantCultureIgnoreCase) >= 0 || handle.UserNumber.ToString().Contains(groupGroup.Value))
                                            .SelectMany((handle) => handle.Info.GroupInfo.FixtureIds)
                                            .Distinct();
                            results = results.Join(fixtureIds, (fixture) => fixture.TitanId, (id) => id, (fixture, id) => fixture);
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// One filter per candidate fixture. It registers as an info client of its handle, watches
        /// that fixture's dimmer control state and caches the last visibility result.
        /// </summary>
        class FixtureFilter : IDisposable
        {
            private readonly FixtureDataSource parent;

            private FixtureHandle fixtureHandle;
            private FixtureControlStateInfo dimmerInfo;
            private bool isVisible;

            public FixtureFilter(FixtureDataSource parent)
            {
                this.parent = parent;
            }

            /// <summary>
            /// Moving to a new handle deregisters from the old one before registering with the new
            /// one. The dimmer state comes from ControlMap under FixtureControlId.Dimmer, and a
            /// missing entry leaves DimmerInfo null.
            /// </summary>
            public FixtureHandle FixtureHandle
            {
                get { return this.fixtureHandle; }
                set
                {
                    if (this.fixtureHandle != value)
                    {
                        if (this.fixtureHandle != null && this.fixtureHandle.Info != null)
                            this.fixtureHandle.DeRegisterInfoClient(this);

                        this.fixtureHandle = value;

                        if (this.fixtureHandle != null && this.fixtureHandle.Info != null)
                        {
                            this.fixtureHandle.RegisterInfoClient(this);

                            this.fixtureHandle.Info.ControlMap.TryGetValue((int)FixtureControlId.Dimmer, out FixtureControlStateInfo newInfo);
                            DimmerInfo = newInfo;
                        }
                        else
                        {
                            DimmerInfo = null;
                        }
                    }
                }
            }

            /// <summary>
            /// Moves the Updated subscription so only the current dimmer state raises re-checks.
            /// </summary>
            private FixtureControlStateInfo DimmerInfo
            {
                get { return this.dimmerInfo; }
                set
                {
                    if (this.dimmerInfo != value)
                    {
                        if (this.dimmerInfo != null)
                            this.dimmerInfo.Updated -= DimmerInfo_Updated;

                        this.dimmerInfo = value;

                        if (this.dimmerInfo != null)
                            this.dimmerInfo.Updated += DimmerInfo_Updated;
                    }
                }
            }

            /// <summary>
            /// Routed through IsVisible so the parent queues a refresh only when visibility
            /// actually flips.
            /// </summary>
            private void DimmerInfo_Updated(object sender, EventArgs e)
            {
                IsVisible = parent.FilterFixture(FixtureHandle, DimmerInfo);
            }


            /// <summary>
            /// Writes the field directly, skipping the IsVisible setter, so evaluating filters
            /// while the parent builds its list does not queue another refresh.
            /// </summary>
            public bool RefreshFilter()
            {
                return isVisible = parent.FilterFixture(FixtureHandle, DimmerInfo);
            }

            public bool IsVisible
            {
                get { return isVisible; }
                set
                {
                    if (isVisible != value)
                    {
                        isVisible = value;
                        parent.RefreshFilterAsync();
                    }
                }
            }

            /// <summary>
            /// Assigning null deregisters from the handle and, through DimmerInfo, drops the
            /// Updated subscription.
            /// </summary>
            public void Dispose()
            {
                FixtureHandle = null;
            }
        }
    }
}
