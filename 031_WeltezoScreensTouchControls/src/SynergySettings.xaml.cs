/*
 * Shows media server nodes beside Titan surfaces and their layers, draws connection lines from
 * each surface to the server or output it is assigned to, and turns touch commands into named
 * events fired through the ContextExecutor. Refreshes come from UpdateViewModels and from the
 * TitanSurfaces controller's count-changed event, and each refill path ends by rebuilding
 * TitanSurfaceOutputConnections from TitanSurfaceModels, UnmatchedSurfaces and MediaServers. Two
 * pieces of selection state are shared by the commands: SelectedMediaServerIdentifier picks the
 * target server, and SelectedSurfaceItem picks a surface or layer, which GetSelectedSurfaceId
 * reduces to a surface id for push, link, unlink and layer-create events. Linking an unmatched
 * surface takes two steps: BeginLinkUnmatchedSurface arms it, and the next non-null
 * SelectedSurfaceItem completes it through OnSelectedSurfaceItemChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Weltezo.Acw;
using Weltezo.Acw.Ai;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Media;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Displays a tree of connected Titanium Media Servers, the Media Engines and Driver Nodes, and provides a means of assigning a Media Server to the current Output.
    /// </summary>
    [LayoutControl("SynergySettingsControl")]
    [MenuProvider("SynergySettingsControl")]
    public class SynergySettings : TitanNetBaseControl
    {
        #region Constructors

        static SynergySettings()
        {
            // Override the default style metadata using the framework property metadata object to have the style apply to 
            // all instances of the control type, derived controls will not inherit these changes.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SynergySettings), new FrameworkPropertyMetadata(typeof(SynergySettings)));
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SynergySettings()
        {
            // Add the event handlers for the commands
            CommandBindings.Add(new CommandBinding(SelectSurfaceItem, SelectSurfaceItemExecuted));
            // Each binding routes one of the static RoutedUICommands declared on this class to its
            // handler, so commands raised from inside the control template reach this instance.
            CommandBindings.Add(new CommandBinding(SelectMediaServerNode, SelectMediaServerNodeExecuted));
            CommandBindings.Add(new CommandBinding(SelectOutput, SelectOutputExecuted));
            CommandBindings.Add(new CommandBinding(AddSurfaceItem, AddSurfaceItemExecuted));
            CommandBindings.Add(new CommandBinding(CloseAddPane, CloseAddPaneExecuted));
            CommandBindings.Add(new CommandBinding(SetSelectedSurfaceItemLayerRenderOrder, SetSelectedSurfaceItemLayerRenderOrderExecuted));
            CommandBindings.Add(new CommandBinding(SetSelectedSurfaceItemCanvasResolution, SetSelectedSurfaceItemCanvasResolutionExecuted));
            CommandBindings.Add(new CommandBinding(SetSelectedSurfaceItemSpeedSource, SetSelectedSurfaceItemSpeedSourceExecuted));
            CommandBindings.Add(new CommandBinding(BeginEditSelectedSurfaceItemProperty, BeginEditSelectedSurfaceItemPropertyExecuted));
            CommandBindings.Add(new CommandBinding(PullUnmatchedSurface, PullUnmatchedSurfaceExecuted));
            CommandBindings.Add(new CommandBinding(BeginLinkUnmatchedSurface, BeginLinkUnmatchedSurfaceExecuted));
            CommandBindings.Add(new CommandBinding(LinkUnmatchedSurfaceToNewSurface, LinkUnmatchedSurfaceToNewSurfaceExecuted));
            CommandBindings.Add(new CommandBinding(OpenSurfaceColourPickerPopup, OpenSurfaceColourPickerPopupExecuted));
            // Deletion reuses ApplicationCommands.Delete instead of a custom command, so the
            // standard Delete command, including its key gesture, runs DeleteSurfaceItemExecuted.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, DeleteSurfaceItemExecuted));
            CommandBindings.Add(new CommandBinding(UnassignSurface, UnassignSurfaceExecuted));
            CommandBindings.Add(new CommandBinding(OpenSynergyFixtures, OpenSynergyFixturesExecuted));
            CommandBindings.Add(new CommandBinding(OpenServerDeveloperMenu, OpenServerDeveloperMenuExecuted));

            // The collection properties are registered with a null default, so each instance
            // creates its own collections here. The Fill methods only sync into these objects and
            // never replace them, so bindings in the template stay attached to the same instances.
            MediaServers = new ObservableCollection<SynergySettingsServerViewModel>();
            TitanSurfaceModels = new ObservableCollection<SynergySettingsSurfaceViewModel>();
            TitanSurfaceOutputConnections = new ObservableCollection<SynergySettingsConnectionViewModel>();
            UnmatchedSurfaces = new ObservableCollection<SynergySettingsUnmatchedSurfaceViewModel>();
            SelectedMediaServer = new TitanNetNodeViewModel();
        }

        public override void OnApplyTemplate()
        {
            try
            {
                // Template parts are optional: each lookup uses 'as' and a null check, so a
                // template that lacks a part loses only the behaviour tied to it.
                var mediaServerList = GetTemplateChild("PART_MediaServerList") as ItemsControl;
                if (mediaServerList != null)
                {
                    // The ScrollViewer inside the items control exists in the visual tree only
                    // once the list has loaded, so it is looked up in the Loaded handler; until
                    // then mediaServerScroller stays null and the tied scroll bar skips it.
                    mediaServerList.Loaded += (o, e) =>
                    {
                        mediaServerScroller = VisualTreeHelperExtended.GetVisualChild<ScrollViewer>(mediaServerList);
                    };
                }

                surfaceScroller = GetTemplateChild("PART_SurfaceScroller") as ScrollViewer;

                var tiedMediaScrollBar = GetTemplateChild("PART_TiedMediaScrollBar") as ScrollBar;
                if (tiedMediaScrollBar != null)
                {
                    // One scroll bar drives both lists. Its Value is multiplied by each list's
                    // ScrollableHeight, so it acts as a fraction of the scrollable range: with
                    // Value 0.25, a list with ScrollableHeight 800 scrolls to 200 and one with 400
                    // scrolls to 100, keeping both at the same relative position.
                    tiedMediaScrollBar.ValueChanged += (o, e) =>
                    {
                        if (mediaServerScroller != null)
                        {
                            mediaServerScroller.ScrollToVerticalOffset(mediaServerScroller.ScrollableHeight * tiedMediaScrollBar.Value);
                        }
                        if (surfaceScroller != null)
                        {
                            surfaceScroller.ScrollToVerticalOffset(surfaceScroller.ScrollableHeight * tiedMediaScrollBar.Value);
                        }
                    };
                }

                // Assigning through the property setter attaches the Opened and Closed handlers to
                // the new popup and detaches them from any earlier one.
                SurfaceColourPickerPopup = GetTemplateChild("PART_SurfaceColourPickerPopup") as Popup;

                base.OnApplyTemplate();
            }
            catch (Exception ex)
            {
                // Errors while applying the template are logged rather than rethrown, so the
                // control keeps running without the parts that failed.
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        #endregion
        #region Layout Control
        #region Interface

        protected override void RegisterInterface()
        {
            // Registers this control as a menu provider and declares event names through
            // TryRegisterEvent; the constants passed further down are the private event ids
            // declared next to the commands.
            Provider.RegisterProvider(this);
            Provider.TryRegisterEvent("SynergySettings.OnPropertySelected");
            Provider.TryRegisterEvent("MenuItemModels.BeginEditMenuProperty");
            Provider.TryRegisterEvent("MenuItemModels.BeginEditTextMenuProperty");
            Provider.TryRegisterEvent("MenuItemModels.FinishEditMenuProperty");
            Provider.TryRegisterEvent("SynergySettings.OnEdit.Protocol");
            Provider.TryRegisterEvent("SynergySettings.BeginEditProperty");
            Provider.TryRegisterEvent("SynergySettings.EndEditProperty");
            Provider.TryRegisterEvent("SynergySettings.CancelEditProperty");
            Provider.TryRegisterEvent("SynergySettings.OpenSurfaceLayers");
            Provider.TryRegisterEvent(SelectSurfaceItemEventId);
            Provider.TryRegisterEvent(CreateSurfaceEventId);
            Provider.TryRegisterEvent(CreateSurfaceLayerEventId);
            Provider.TryRegisterEvent(DeleteSurfaceItemEventId);
            Provider.TryRegisterEvent(ClearSelectedSurfaceItemEventId);
            Provider.TryRegisterEvent(SetSurfaceItemPropertyEventId);
            Provider.TryRegisterEvent(PushSurfaceEventId);
            Provider.TryRegisterEvent(LinkSurfaceEventId);
            Provider.TryRegisterEvent(UnlinkSurfaceEventId);
            Provider.TryRegisterEvent(PullSurfacesEventId);
            Provider.TryRegisterEvent("SynergySettings.OpenServerDeveloperMenu");
            base.RegisterInterface();
        }

        #endregion
        #region Disposal

        public override void Dispose()
        {
            // The clear-selection event is fired before any state is released, the same event
            // ClearSurfaceItemSelection sends during normal use.
            ContextExecutor.FireEvent(ClearSelectedSurfaceItemEventId);

            Handles = null;
            // Setting TitanSurfaces to null goes through its setter, which unsubscribes from
            // TitanSurfaceCountChanged so the controller no longer calls back into this control;
            // the queued job in BeginFillUnmatchedSurfaces checks for this null too.
            TitanSurfaces = null;

            MediaServers.DisposeAndClear();
            TitanSurfaceModels.DisposeAndClear();
            TitanSurfaceOutputConnections.DisposeAndClear();
            UnmatchedSurfaces.DisposeAndClear();

            SelectedMediaServer.Info = null;
            SelectedMediaServerModel = null;

            SurfaceColourPickerPopup = null;

            base.Dispose();
        }

        #endregion
        #region Model

        private Weltezo.Titan.Controllers.Handles.HandleController handleController;
        private Weltezo.Titan.Controllers.Media.TitanSurfaceController titanSurfaceController;

        /// <summary>
        /// Only stores the handle controller; unlike TitanSurfaces, assigning it triggers no
        /// refresh and no event subscription.
        /// </summary>
        public Weltezo.Titan.Controllers.Handles.HandleController Handles
        {
            get
            {
                return handleController;
            }
            set
            {
                if (handleController != value)
                {
                    handleController = value;
                }
            }
        }

        public Weltezo.Titan.Controllers.Media.TitanSurfaceController TitanSurfaces
        {
            get
            {
                return titanSurfaceController;
            }
            set
            {
                // The count-changed subscription moves from the old controller to the new one, so
                // only the current controller can trigger surface refreshes. Assigning the same
                // instance again does nothing, and assigning null only unsubscribes without
                // refilling.
                if (titanSurfaceController != value)
                {
                    if (titanSurfaceController != null)
                    {
                        titanSurfaceController.TitanSurfaceCountChanged -= TitanSurfaces_TitanSurfaceCountChanged;
                    }

                    titanSurfaceController = value;

                    if (titanSurfaceController != null)
                    {
                        titanSurfaceController.TitanSurfaceCountChanged += TitanSurfaces_TitanSurfaceCountChanged;
                        FillTitanNetNodes();
                    }
                }
            }
        }

        /// <summary>
        /// Refills surfaces and connection lines when the surface count changes. The work is queued
        /// with workQueue.UniqueInvoke under key 1, and Dispatcher.Invoke inside the job runs both
        /// fills on the UI thread, where the bound collections are changed. Surfaces are filled
        /// before connections because the connection pass reads TitanSurfaceModels.
        /// </summary>
        void TitanSurfaces_TitanSurfaceCountChanged(object sender, EventArgs e)
        {
            // Queue an update of the Titan Surfaces on the UI thread
            workQueue.UniqueInvoke(1, (Action)(() =>
                Dispatcher.Invoke((Action)delegate
                {
                    FillTitanSurfaces();
                    FillTitanSurfaceOutputConnections();
                })));
        }

        /// <summary>
        /// Reads the two controllers out of the Properties dictionary by key. Off the UI thread it
        /// re-enters itself synchronously through Dispatcher.Invoke, because the TitanSurfaces
        /// setter refills bound collections. A missing key leaves the current controller unchanged,
        /// while a value of another type sets it to null through 'as'.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (Dispatcher.CheckAccess())
            {
                if (Properties != null)
                {
                    if (Properties.ContainsKey("HandleController"))
                    {
                        Handles = Properties["HandleController"].Value as HandleController;
                    }
                    if (Properties.ContainsKey("TitanSurfaceController"))
                    {
                        TitanSurfaces = Properties["TitanSurfaceController"].Value as TitanSurfaceController;
                    }
                }
            }
            else
            {
                Dispatcher.Invoke((Action)(() => OnPropertiesChanged()));
            }
        }

        /// <summary>
        /// Listen for changes in the properties to update the Model Views and notify the owner view when the user level changes.
        /// </summary>
        /// <param name="e">Event Arguments containing the changed menu property, new and old values and parameter levels.</param>
        protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
        {
            // Uses the same UI-thread pattern as OnPropertiesChanged, but base.OnPropertyChanged
            // is called only inside the UI-thread branch, so the base sees each change once.
            if (Dispatcher.CheckAccess())
            {
                base.OnPropertyChanged(e);

                if (e != null)
                {
                    switch (e.PropertyId)
                    {
                        // Surface and layer context are tracked separately. A new surface selects
                        // the model whose Id equals the handle's TitanId; if none matches,
                        // FirstOrDefault gives null and the selection clears through the setter. A
                        // null surface clears the selection only when there is no context layer
                        // either, so clearing one context keeps an item selected through the
                        // other.
                        case "ContextTitanSurface":
                            ContextSurface = e.NewValue as TitanSurfaceHandle;
                            if (ContextSurface != null)
                            {
                                SelectedSurfaceItem = TitanSurfaceModels.FirstOrDefault(s => s.Id == ContextSurface.TitanId);
                            }
                            else if (ContextLayer != null)
                            {
                                // Keep the context layer selected
                            }
                            else
                            {
                                ClearSurfaceItemSelection();
                            }
                            break;
                        // The legend and canvas-resolution cases leave the view alone and keep the
                        // MenuProperty that owns the mutated parameter, so
                        // BeginEditSelectedSurfaceItemPropertyExecuted can hand it to the editor
                        // later. e.Parameter must be a MutatedActionParameter here, otherwise
                        // reading Parent throws.
                        case "ContextTitanSurface.Legend":
                            selectedSurfaceNameProperty = (e.Parameter as MutatedActionParameter).Parent as MenuProperty;
                            break;
                        case "ContextTitanSurface.CanvasResolutionX":
                            selectedSurfaceItemCanvasResolutionXProperty = (e.Parameter as MutatedActionParameter).Parent as MenuProperty;
                            break;
                        case "ContextTitanSurface.CanvasResolutionY":
                            selectedSurfaceItemCanvasResolutionYProperty = (e.Parameter as MutatedActionParameter).Parent as MenuProperty;
                            break;
                        case "ContextTitanSurfaceLayer":
                            ContextLayer = e.NewValue as FixtureHandle;
                            if (ContextLayer != null)
                            {
                                // Layers are searched across every surface by flattening each
                                // surface's Layers, so a layer is found whichever surface owns it;
                                // the null and fallback handling mirrors the surface case.
                                SelectedSurfaceItem = TitanSurfaceModels.SelectMany(s => s.Layers).FirstOrDefault(l => l.Id == ContextLayer.TitanId);
                            }
                            else if (ContextSurface != null)
                            {
                                // Keep the context surface selected
                            }
                            else
                            {
                                ClearSurfaceItemSelection();
                            }
                            break;
                        case "ContextTitanSurfaceLayer.Legend":
                            selectedSurfaceLayerNameProperty = (e.Parameter as MutatedActionParameter).Parent as MenuProperty;
                            break;
                        // Both flags are unboxed with a hard cast, so the new value must be a
                        // bool. When ShowUnmatchedSurfaces actually changes, its change callback
                        // recolours unmatched surfaces and redraws connections.
                        case "ShowUnmatchedSurfaces":
                            ShowUnmatchedSurfaces = (bool)e.NewValue;
                            break;
                        case "SurfaceAssignmentInProgress":
                            SurfaceAssignmentInProgress = (bool)e.NewValue;
                            break;
                        default: break;
                    }
                }
            }
            else
            {
                Dispatcher.Invoke((Action)(() => OnPropertyChanged(e)));
            }
        }

        #region Editable properties

        public ObservableCollection<SynergySettingsServerViewModel> MediaServers
        {
            get { return (ObservableCollection<SynergySettingsServerViewModel>)GetValue(MediaServersProperty); }
            set { SetValue(MediaServersProperty, value); }
        }

        public static readonly DependencyProperty MediaServersProperty = DependencyProperty.Register(
            nameof(MediaServers), typeof(ObservableCollection<SynergySettingsServerViewModel>), typeof(SynergySettings), new UIPropertyMetadata(null));

        public ObservableCollection<SynergySettingsSurfaceViewModel> TitanSurfaceModels
        {
            get { return (ObservableCollection<SynergySettingsSurfaceViewModel>)GetValue(TitanSurfaceModelsProperty); }
            set { SetValue(TitanSurfaceModelsProperty, value); }
        }

        public static readonly DependencyProperty TitanSurfaceModelsProperty = DependencyProperty.Register(
            nameof(TitanSurfaceModels), typeof(ObservableCollection<SynergySettingsSurfaceViewModel>), typeof(SynergySettings), new UIPropertyMetadata(null));

        public ObservableCollection<SynergySettingsConnectionViewModel> TitanSurfaceOutputConnections
        {
            get { return (ObservableCollection<SynergySettingsConnectionViewModel>)GetValue(TitanSurfaceOutputConnectionsProperty); }
            set { SetValue(TitanSurfaceOutputConnectionsProperty, value); }
        }

        public static readonly DependencyProperty TitanSurfaceOutputConnectionsProperty = DependencyProperty.Register(
            nameof(TitanSurfaceOutputConnections), typeof(ObservableCollection<SynergySettingsConnectionViewModel>), typeof(SynergySettings), new UIPropertyMetadata(null));

        public ObservableCollection<SynergySettingsUnmatchedSurfaceViewModel> UnmatchedSurfaces
        {
            get { return (ObservableCollection<SynergySettingsUnmatchedSurfaceViewModel>)GetValue(UnmatchedSurfacesProperty); }
            set { SetValue(UnmatchedSurfacesProperty, value); }
        }

        public static readonly DependencyProperty UnmatchedSurfacesProperty = DependencyProperty.Register(
            nameof(UnmatchedSurfaces), typeof(ObservableCollection<SynergySettingsUnmatchedSurfaceViewModel>), typeof(SynergySettings), new UIPropertyMetadata(null));

        #endregion
        #region Model Updates

        /// <summary>
        /// Servers are filled first so that FillTitanSurfaceOutputConnections, which runs last, can
        /// find each assignment's server in MediaServers. BeginFillUnmatchedSurfaces may finish
        /// later on the work queue; its FillUnmatchedSurfaces step rebuilds the connections again
        /// once the unmatched list arrives.
        /// </summary>
        protected override void UpdateViewModels()
        {
            base.UpdateViewModels();

            FillMediaServers();
            FillTitanSurfaces();
            BeginFillUnmatchedSurfaces();
            FillTitanSurfaceOutputConnections();
        }

        private void FillMediaServers()
        {
            // Only nodes whose hardware identifiers include "Media Engine" become server models.
            // For each one, DeveloperMode sets SkipVersionCheck, the node info is stored, and
            // IsSelected is recomputed from SelectedMediaServerIdentifier, so the highlighted
            // server follows the identifier after every refresh. The node matching that identifier
            // also resyncs SelectedMediaServer.
            if (NodeInfo != null)
            {
                // Update the media servers with current media engine information
                MediaServers.SyncModels(
                    NodeInfo.Where(n => n.GetHardwareIdentifiers().Contains("Media Engine")),
                    (info, model) =>
                    {
                        model.SkipVersionCheck = DeveloperMode;
                        model.Info = info;

                        if (info.Id == SelectedMediaServerIdentifier)
                        {
                            SelectedMediaServer.SyncData(info, LoggingController);
                        }

                        model.IsSelected = model.DeviceId == SelectedMediaServerIdentifier;
                    });

                // With no server chosen yet, the first listed server is selected automatically.
                // refresh is false here, so this automatic pick skips the node refresh and
                // unmatched-surface reload that a user's selection triggers.
                if (string.IsNullOrEmpty(SelectedMediaServerIdentifier) && MediaServers.Any())
                {
                    SelectMediaServer(MediaServers.First(), false);
                }

                // Refresh the server names used by Titan Surfaces
                UpdateTitanSurfaceServerNames();
            }
        }

        private void FillTitanSurfaces()
        {
            // Update the media surfaces with current titan surface information
            if (TitanSurfaces == null)
            {
                return;
            }
            // Surface models follow UserNumber order; FillTitanSurfaceOutputConnections hands out
            // connection offsets in this same collection order, so connection lines stack by user
            // number after any unmatched surfaces.
            TitanSurfaceModels.SyncModels(TitanSurfaces.GetAllSurfaceHandles().OrderBy(h => h.UserNumber),
            (handle, model) =>
            {
                model.ItemHandle = handle;
            });
        }

        private void UpdateTitanSurfaceServerNames()
        {
            // Maps each server's DeviceId to its Name. ToDictionary throws ArgumentException when
            // two servers share a DeviceId, so the server list must hold distinct ids.
            Dictionary<string, string> serverNames = MediaServers.ToDictionary(s => s.DeviceId, s => s.Name);

            foreach (SynergySettingsSurfaceViewModel model in TitanSurfaceModels)
            {
                // Assignment.Item1 is the assigned server's device id. When that server is not in
                // MediaServers the raw id is shown instead of a name, and an unassigned surface
                // gets an empty name rather than keeping an earlier one.
                if (model.SurfaceInfo != null && model.SurfaceInfo.Assignment != null)
                {
                    if (!serverNames.TryGetValue(model.SurfaceInfo.Assignment.Item1, out string name))
                    {
                        name = model.SurfaceInfo.Assignment.Item1;
                    }

                    model.ServerName = name;
                }
                else
                {
                    model.ServerName = string.Empty;
                }
            }
        }

        private void BeginFillUnmatchedSurfaces()
        {
            // Unmatched surfaces are read per server, so nothing is fetched until a server is
            // selected; with no controller or no selection the list is emptied at once. Key 2
            // keeps this job apart from the key-1 surface refresh. The server id is passed as the
            // job's argument when it is queued, so the query targets the server selected at that
            // moment even if the selection moves before the job runs.
            if (TitanSurfaces != null && !string.IsNullOrEmpty(SelectedMediaServerIdentifier))
            {
                this.workQueue.UniqueInvoke(2, (Action<string>)((string server) =>
                    {
                        // TitanSurfaces is checked again inside the job because Dispose sets it to
                        // null and the job may run after that. The result is passed to the UI
                        // thread with Dispatcher.Invoke before the bound collection is touched.
                        if (TitanSurfaces != null)
                        {
                            var info = TitanSurfaces.GetUnmatchedSurfacesOnServer(server);

                            Dispatcher.Invoke(() =>
                                {
                                    FillUnmatchedSurfaces(info);
                                });
                        }
                    }), SelectedMediaServerIdentifier);
            }
            else
            {
                FillUnmatchedSurfaces(null);
            }
        }

        private void FillUnmatchedSurfaces(IEnumerable<AiSurfaceInformation> unmatchedSurfaces)
        {
            if (unmatchedSurfaces != null)
            {
                // Only entries whose SurfaceType is Undefined are kept. Each model takes the
                // selected server's ComputerName, since the list was fetched from that server, and
                // a colour that depends on ShowUnmatchedSurfaces. A null input, sent when no
                // server is selected, empties the list.
                UnmatchedSurfaces.SyncModels(
                    unmatchedSurfaces.Where(s => s.SurfaceType == TitanSurfaceType.Undefined),
                    (info, model) =>
                    {
                        model.Info = info;
                        model.ServerName = SelectedMediaServer.ComputerName;
                        model.UpdateColour(ShowUnmatchedSurfaces);
                    });
            }
            else
            {
                UnmatchedSurfaces.Clear();
            }
            // Connections are rebuilt after every change to this list, with or without data,
            // because unmatched entries can add or remove lines.
            FillTitanSurfaceOutputConnections();
        }

        #endregion
        #region View Model Updates

        /// <summary>
        /// Builds a flat list of surface-to-server and surface-to-output links, gives each
        /// connected surface a vertical offset, then syncs the list into
        /// TitanSurfaceOutputConnections. connectedSurfaces records which surfaces got at least one
        /// line; as a set it counts a surface with several outputs once when the offsets are shared
        /// out.
        /// </summary>
        private void FillTitanSurfaceOutputConnections()
        {
            var connectionInfos = new List<MediaConnectionInfo>();
            var connectedSurfaces = new HashSet<int>();

            foreach (SynergySettingsSurfaceViewModel surface in TitanSurfaceModels)
            {
                // Assignment pairs a server device id with a list of output indices. A surface
                // without an assignment, or whose server is not in MediaServers, draws no line and
                // gets no offset.
                if (surface.SurfaceInfo.Assignment != null)
                {
                    Tuple<string, List<int>> assignment = surface.SurfaceInfo.Assignment;
                    SynergySettingsServerViewModel server = MediaServers.FirstOrDefault(s => s.DeviceId == assignment.Item1);
                    if (server != null)
                    {
                        // Each index picks an output by position in server.Outputs;
                        // ElementAtOrDefault gives null for an index outside the list, and that
                        // index is skipped. Example: indices [0, 5] on a server with 2 outputs
                        // draw one line, to output 0. A line counts as healthy only while its
                        // server is both healthy and claimed.
                        if (assignment.Item2.Any())
                        {
                            foreach (SynergySettingsServerOutputViewModel output in assignment.Item2.Select(i => server.Outputs.ElementAtOrDefault(i)))
                            {
                                if (output != null)
                                {
                                    connectionInfos.Add(new MediaConnectionInfo()
                                    {
                                        Surface = surface,
                                        ServerConnectible = output,
                                        IsHealthy = server.IsHealthy && server.IsClaimed
                                    });

                                    connectedSurfaces.Add(surface.Id);
                                }
                            }
                        }
                        else
                        {
                            // don't worry about health info from sub systems here. This ensures connections are red if the surface cannot connect to the server.
                            connectionInfos.Add(new MediaConnectionInfo()
                            {
                                Surface = surface,
                                ServerConnectible = server,
                                IsHealthy = server.IsHealthy && server.IsClaimed
                            });

                            connectedSurfaces.Add(surface.Id);
                        }
                    }
                }
            }

            // Unmatched surfaces add lines only while ShowUnmatchedSurfaces is on, and always to
            // the selected server, because FillUnmatchedSurfaces builds their list from that
            // server alone. Their key in connectedSurfaces is SurfaceIndex rather than Id.
            if (ShowUnmatchedSurfaces)
            {
                // Don't display unmatched surface connections in healthy colours
                foreach (SynergySettingsUnmatchedSurfaceViewModel model in UnmatchedSurfaces)
                {
                    // Show a connection from unmatched surfaces with selected media server
                    if (SelectedMediaServer != null)
                    {
                        SynergySettingsServerViewModel server = MediaServers.FirstOrDefault(s => s.DeviceId == SelectedMediaServerIdentifier);
                        if (server != null)
                        {
                            // ConnectedOutputs plays the part that Assignment.Item2 plays for
                            // assigned surfaces: each listed output gets a line, out-of-range
                            // indices are skipped, and an empty list draws one line to the server
                            // node.
                            if (model.Info.ConnectedOutputs.Any())
                            {
                                foreach (SynergySettingsServerOutputViewModel output in
                                    model.Info.ConnectedOutputs.Select(i => server.Outputs.ElementAtOrDefault(i)))
                                {
                                    if (output != null)
                                    {
                                        connectionInfos.Add(new MediaConnectionInfo()
                                        {
                                            Surface = model,
                                            ServerConnectible = output,
                                            IsHealthy = false
                                        });

                                        connectedSurfaces.Add(model.SurfaceIndex);
                                    }
                                }
                            }
                            else
                            {
                                // don't worry about health info from sub systems here. This ensures connections are red if the surface cannot connect to the server.
                                connectionInfos.Add(new MediaConnectionInfo()
                                {
                                    Surface = model,
                                    ServerConnectible = server,
                                    IsHealthy = false
                                });

                                connectedSurfaces.Add(model.SurfaceIndex);
                            }
                        }
                    }
                }
            }

            // The vertical span is split into connectedSurfaces.Count + 1 equal gaps and the first
            // line sits one gap down. Example: three connected surfaces give a spacing of 0.25 and
            // offsets 0.25, 0.5 and 0.75; with none connected the spacing is 1 and no offsets are
            // set. Unmatched surfaces take the first offsets, then Titan surfaces in collection
            // order.
            var connectionSpace = 1.0 / (connectedSurfaces.Count + 1);
            var connectionOffset = connectionSpace; // Have an empty space at the top of the connection pool. Makes sure connection lines look more like it is connecting to purple node names, not black.
            if (ShowUnmatchedSurfaces)
            {
                foreach (SynergySettingsUnmatchedSurfaceViewModel m in UnmatchedSurfaces.Where(s => connectedSurfaces.Contains(s.SurfaceIndex)))
                {
                    m.ConnectionOffset = connectionOffset;
                    connectionOffset += connectionSpace;
                }
            }

            foreach (SynergySettingsSurfaceViewModel s in TitanSurfaceModels.Where(s => connectedSurfaces.Contains(s.Id)))
            {
                s.ConnectionOffset = connectionOffset;
                connectionOffset += connectionSpace;
            }

            // Existing connection models are matched to the freshly built list, and each model's
            // ConnectionError is the inverse of IsHealthy, so every unmatched line and every line
            // to an unhealthy or unclaimed server is flagged.
            TitanSurfaceOutputConnections.SyncModels(connectionInfos,
                (info, model) =>
                {
                    model.Surface = info.Surface;
                    model.ServerConnectible = info.ServerConnectible;
                    model.ConnectionError = !info.IsHealthy;
                });
        }

        #endregion

        #endregion
        #region Surface Items

        #region Visuals

        /// <summary>
        /// The setter moves the "SynergySettingsSelection" flag on the item handles: the old item's
        /// handle is cleared before the value changes and the new item's handle is set after.
        /// Bindings and direct SetValue calls bypass this CLR wrapper, so only assignments through
        /// this property update the handle flags, while the change callback runs in both cases.
        /// </summary>
        public SynergySettingsSurfaceItemViewModel SelectedSurfaceItem
        {
            get { return (SynergySettingsSurfaceItemViewModel)GetValue(SelectedSurfaceItemProperty); }
            set
            {
                if (SelectedSurfaceItem != null && SelectedSurfaceItem.ItemHandle != null)
                {
                    SelectedSurfaceItem.ItemHandle.SetSelected("SynergySettingsSelection", false);
                }

                SetValue(SelectedSurfaceItemProperty, value);

                if (SelectedSurfaceItem != null && SelectedSurfaceItem.ItemHandle != null)
                {
                    SelectedSurfaceItem.ItemHandle.SetSelected("SynergySettingsSelection", true);
                }
            }
        }

        /// <summary>
        /// OnSelectedSurfaceItemChanged runs only when the stored value actually changes, so
        /// assigning the same item again does not complete a pending link.
        /// </summary>
        public static readonly DependencyProperty SelectedSurfaceItemProperty = DependencyProperty.Register(
            nameof(SelectedSurfaceItem), typeof(SynergySettingsSurfaceItemViewModel), typeof(SynergySettings), new UIPropertyMetadata(null,
                        new PropertyChangedCallback(OnSelectedSurfaceItemChanged)));

        private static void OnSelectedSurfaceItemChanged(
            DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // Any change of selection abandons a property edit in progress and closes the
            // resolution and speed-source pickers, since those act on the selected item. A
            // non-null new selection while a link is armed becomes the link target; a change to
            // null never completes a link, which lets BeginLinkUnmatchedSurfaceExecuted clear the
            // selection after arming.
            SynergySettings view = (SynergySettings)sender;

            view.CancelSelectedSurfaceItemPropertyEdit();

            view.OpenResolutionSelection = false;
            view.OpenSpeedSourceSelection = false;

            if (args.NewValue != null)
            {
                if (view.LinkUnmatchedInProgress)
                {
                    view.LinkUnmatchedSurface();
                }
            }
        }

        /// <summary>
        /// Returns the id of the selected surface contextually, if the user has selected either a surface or a layer.
        /// </summary>
        private int GetSelectedSurfaceId()
        {
            // Returns 0 when nothing is selected, and callers treat only positive ids as a
            // surface. A non-surface item is cast to SynergySettingsSurfaceLayerViewModel and its
            // SurfaceId returned, so a selected layer resolves to the surface that owns it; every
            // non-surface item must therefore be a layer view model.
            int selectedSurface = 0;
            if (SelectedSurfaceItem != null)
            {
                if (MediaHelper.IsSurface(SelectedSurfaceItem.ItemType))
                {
                    selectedSurface = SelectedSurfaceItem.Id;
                }
                else
                {
                    selectedSurface = ((SynergySettingsSurfaceLayerViewModel)SelectedSurfaceItem).SurfaceId;
                }
            }

            return selectedSurface;
        }

        #endregion
        #region Commands

        public static RoutedUICommand SelectSurfaceItem = new RoutedUICommand("SelectSurfaceItem", "SelectSurfaceItem", typeof(SynergySettings));

        private void SelectSurfaceItemExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Selecting only fires the select event with the item's handle; SelectedSurfaceItem
            // itself changes in OnPropertyChanged when the ContextTitanSurface or
            // ContextTitanSurfaceLayer property arrives. A parameter that is not a surface item
            // view model is ignored.
            if (e.Parameter is SynergySettingsSurfaceItemViewModel model)
            {
                ContextExecutor.BeginFireEvent(SelectSurfaceItemEventId, new ActionParameter("handles", model.ItemHandle.ToEnumerable()));
            }
        }

        private void ClearSurfaceItemSelection()
        {
            // Clears the local selection first, which also resets the handle's selection flag
            // through the setter, and then fires the clear event for other listeners.
            SelectedSurfaceItem = null;
            ContextExecutor.BeginFireEvent(ClearSelectedSurfaceItemEventId);
        }

        /// <summary>
        /// These hold the menu properties captured in OnPropertyChanged for the current context
        /// surface and layer. Each stays null until its property change arrives, and until then
        /// BeginEditSelectedSurfaceItemPropertyExecuted fires nothing for it.
        /// </summary>
        private MenuProperty selectedSurfaceNameProperty;
        private MenuProperty selectedSurfaceLayerNameProperty;
        private MenuProperty selectedSurfaceItemCanvasResolutionXProperty;
        private MenuProperty selectedSurfaceItemCanvasResolutionYProperty;

        public static RoutedUICommand SetSelectedSurfaceItemLayerRenderOrder = new RoutedUICommand("SetSelectedSurfaceItemLayerRenderOrder", "SetSelectedSurfaceItemLayerRenderOrder", typeof(SynergySettings));

        private void SetSelectedSurfaceItemLayerRenderOrderExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter is unboxed with a hard cast, so it must be a bool, and an item must be
            // selected; the value goes out as the LayerRenderOrder property through the shared
            // set-property event.
            bool layerRenderOrder = (bool)e.Parameter;

            ContextExecutor.BeginFireEvent(SetSurfaceItemPropertyEventId,
                new ActionParameter("surfaceItemType", SelectedSurfaceItem.ItemType),
                new ActionParameter("surfaceItemHandle", SelectedSurfaceItem.ItemHandle),
                new ActionParameter("propertyName", "LayerRenderOrder"),
                new ActionParameter("value", layerRenderOrder));
        }

        public static readonly DependencyProperty OpenResolutionSelectionProperty = DependencyProperty.Register(
            nameof(OpenResolutionSelection), typeof(bool), typeof(SynergySettings), new UIPropertyMetadata(false));

        public bool OpenResolutionSelection
        {
            get { return (bool)GetValue(OpenResolutionSelectionProperty); }
            set { SetValue(OpenResolutionSelectionProperty, value); }
        }

        public static RoutedUICommand SetSelectedSurfaceItemCanvasResolution = new RoutedUICommand("SetSelectedSurfaceItemCanvasResolution", "SetSelectedSurfaceItemCanvasResolution", typeof(SynergySettings));

        private void SetSelectedSurfaceItemCanvasResolutionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The chosen default resolution is turned into a size by
            // MediaHelper.GetSizeOfDefaultResolution before it is sent. The picker closes even
            // when nothing is selected and no event fires.
            var resolution = (TitanSurfaceDefaultResolutions)e.Parameter;

            if (SelectedSurfaceItem != null)
            {
                ContextExecutor.BeginFireEvent(SetSurfaceItemPropertyEventId,
                    new ActionParameter("surfaceItemType", SelectedSurfaceItem.ItemType),
                    new ActionParameter("surfaceItemHandle", SelectedSurfaceItem.ItemHandle),
                    new ActionParameter("propertyName", "CanvasResolution"),
                    new ActionParameter("value", MediaHelper.GetSizeOfDefaultResolution(resolution)));
            }

            OpenResolutionSelection = false;
        }

        private Popup surfaceColourPickerPopup;
        public Popup SurfaceColourPickerPopup
        {
            get { return surfaceColourPickerPopup; }
            set
            {
                if (surfaceColourPickerPopup != value)
                {
                    if (surfaceColourPickerPopup != null)
                    {
                        surfaceColourPickerPopup.Opened -= OnSurfaceColourPickerPopupOpenedClosed;
                        surfaceColourPickerPopup.Closed -= OnSurfaceColourPickerPopupOpenedClosed;
                        // Once the old popup's Closed handler is detached, a popup that is still
                        // open would never run the close branch that removes the picker's MouseUp
                        // handler, so it is removed here when the popup is being cleared.
                        // SurfaceColourPickerPopup still returns the old popup at this point
                        // because the field is assigned afterwards.
                        if (surfaceColourPickerPopup.IsOpen && value == null)
                        {
                            var surfaceColourPicker = SurfaceColourPickerPopup.FindName("PART_SurfaceColourPicker") as SpectrumColourPicker;
                            if (surfaceColourPicker != null)
                            {
                                surfaceColourPicker.MouseUp -= OnSurfaceColourPickerMouseUp;
                            }
                        }
                    }

                    surfaceColourPickerPopup = value;

                    if (surfaceColourPickerPopup != null)
                    {
                        surfaceColourPickerPopup.Opened += OnSurfaceColourPickerPopupOpenedClosed;
                        surfaceColourPickerPopup.Closed += OnSurfaceColourPickerPopupOpenedClosed;
                    }
                }
            }
        }

        public static readonly DependencyProperty SelectedSurfaceColourProperty = DependencyProperty.Register(
            nameof(SelectedSurfaceColour), typeof(Color), typeof(SynergySettings), new UIPropertyMetadata(Colors.White));

        public Color SelectedSurfaceColour
        {
            get { return (Color)GetValue(SelectedSurfaceColourProperty); }
            set { SetValue(SelectedSurfaceColourProperty, value); }
        }

        public static RoutedUICommand OpenSurfaceColourPickerPopup = new RoutedUICommand("OpenSurfaceColourPickerPopup", "OpenSurfaceColourPickerPopup", typeof(SynergySettings));

        private void OpenSurfaceColourPickerPopupExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Runs only when the command came from the button named PART_SurfaceColourPickerButton
            // and the template supplied the popup; opening it triggers
            // OnSurfaceColourPickerPopupOpenedClosed.
            if (e.OriginalSource is ButtonBase button && button.Name == "PART_SurfaceColourPickerButton" && SurfaceColourPickerPopup != null)
            {
                SurfaceColourPickerPopup.IsOpen = true;
            }
        }

        private void OnSurfaceColourPickerPopupOpenedClosed(object sender, EventArgs e)
        {
            // One handler serves both Opened and Closed and tells them apart by IsOpen. On open
            // the picker is seeded from the selected item, which must exist, with a fully
            // transparent colour (alpha 0) shown as white, and MouseUp is attached; on close it is
            // detached, so the handler is attached once per opening.
            var surfaceColourPicker = SurfaceColourPickerPopup.FindName("PART_SurfaceColourPicker") as SpectrumColourPicker;
            if (surfaceColourPicker != null)
            {
                if (SurfaceColourPickerPopup.IsOpen)
                {
                    if (SelectedSurfaceItem.Colour.A == 0)
                    {
                        SelectedSurfaceColour = Colors.White;
                    }
                    else
                    {
                        SelectedSurfaceColour = SelectedSurfaceItem.Colour;
                    }

                    surfaceColourPicker.MouseUp += OnSurfaceColourPickerMouseUp;
                }
                else
                {
                    surfaceColourPicker.MouseUp -= OnSurfaceColourPickerMouseUp;
                }
            }
        }

        private void OnSurfaceColourPickerMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only a release on the hue and saturation pane sends the colour, as the Halo
            // property, built from SelectedSurfaceColour's alpha, red, green and blue in that
            // order. Any mouse release on the picker closes the popup, whether or not a colour was
            // sent.
            if (e.OriginalSource is FrameworkElement element && element.Name == "PART_HueSaturationPane")
            {
                if (SelectedSurfaceItem != null)
                {
                    ContextExecutor.BeginFireEvent(SetSurfaceItemPropertyEventId,
                        new ActionParameter("surfaceItemType", SelectedSurfaceItem.ItemType),
                        new ActionParameter("surfaceItemHandle", SelectedSurfaceItem.ItemHandle),
                        new ActionParameter("propertyName", "Halo"),
                        new ActionParameter("value", new AcwColour(SelectedSurfaceColour.A, SelectedSurfaceColour.R, SelectedSurfaceColour.G, SelectedSurfaceColour.B)));
                }
            }

            SurfaceColourPickerPopup.IsOpen = false;
        }

        public static readonly DependencyProperty OpenSpeedSourceSelectionProperty = DependencyProperty.Register(
            nameof(OpenSpeedSourceSelection), typeof(bool), typeof(SynergySettings), new UIPropertyMetadata(false));

        public bool OpenSpeedSourceSelection
        {
            get { return (bool)GetValue(OpenSpeedSourceSelectionProperty); }
            set { SetValue(OpenSpeedSourceSelectionProperty, value); }
        }

        public static RoutedUICommand SetSelectedSurfaceItemSpeedSource = new RoutedUICommand("SetSelectedSurfaceItemSpeedSource", "SetSelectedSurfaceItemSpeedSource", typeof(SynergySettings));

        private void SetSelectedSurfaceItemSpeedSourceExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var speedSource = (TitanSurfaceLayerSpeedSource)e.Parameter;

            // Only layers get a speed source; for any other selected item type nothing is sent and
            // the picker stays open. The parameter must be a TitanSurfaceLayerSpeedSource and an
            // item must be selected.
            if (SelectedSurfaceItem.ItemType == TitanSurfaceItemType.Layer)
            {
                AcwMaster master;
                // BPM1 to BPM8 map to BPM masters 0 to 7, and Rate1 to Rate4 map to rate masters
                // 0 to 3. For example, BPM3 becomes BPM master 2. Any other
                // value sends AcwMaster.None.
                switch (speedSource)
                {
                    case TitanSurfaceLayerSpeedSource.BPM1:
                        master = new AcwMaster(AcwMasterType.BPMMaster, 0);
                        break;
                    case TitanSurfaceLayerSpeedSource.BPM2:
                        master = new AcwMaster(AcwMasterType.BPMMaster, 1);
                        break;
                    case TitanSurfaceLayerSpeedSource.BPM3:
                        master = new AcwMaster(AcwMasterType.BPMMaster, 2);
                        break;
                    case TitanSurfaceLayerSpeedSource.BPM4:
                        master = new AcwMaster(AcwMasterType.BPMMaster, 3);
                        break;
                    case TitanSurfaceLayerSpeedSource.BPM5:
                        master = new AcwMaster(AcwMasterType.BPMMaster, 4);
                        break;
                    case TitanSurfaceLayerSpeedSource.BPM6:
                        master = new AcwMaster(AcwMasterType.BPMMaster, 5);
                        break;
                    case TitanSurfaceLayerSpeedSource.BPM7:
                        master = new AcwMaster(AcwMasterType.BPMMaster, 6);
                        break;
                    case TitanSurfaceLayerSpeedSource.BPM8:
                        master = new AcwMaster(AcwMasterType.BPMMaster, 7);
                        break;
                    case TitanSurfaceLayerSpeedSource.Rate1:
                        master = new AcwMaster(AcwMasterType.RateMaster, 0);
                        break;
                    case TitanSurfaceLayerSpeedSource.Rate2:
                        master = new AcwMaster(AcwMasterType.RateMaster, 1);
                        break;
                    case TitanSurfaceLayerSpeedSource.Rate3:
                        master = new AcwMaster(AcwMasterType.RateMaster, 2);
                        break;
                    case TitanSurfaceLayerSpeedSource.Rate4:
                        master = new AcwMaster(AcwMasterType.RateMaster, 3);
                        break;
                    default:
                        master = AcwMaster.None;
                        break;
                }

                ContextExecutor.BeginFireEvent(SetSurfaceItemPropertyEventId,
                    new ActionParameter("surfaceItemType", SelectedSurfaceItem.ItemType),
                    new ActionParameter("surfaceItemHandle", SelectedSurfaceItem.ItemHandle),
                    new ActionParameter("propertyName", "SpeedSource"),
                    new ActionParameter("value", master));

                OpenSpeedSourceSelection = false;
            }
        }

        public static RoutedUICommand BeginEditSelectedSurfaceItemProperty = new RoutedUICommand("BeginEditSelectedSurfaceItemProperty", "BeginEditSelectedSurfaceItemProperty", typeof(SynergySettings));

        private void BeginEditSelectedSurfaceItemPropertyExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Picks which captured menu property to edit: "Name" uses the surface or layer legend
            // depending on the selected item, while "Width" and "Height" use the canvas resolution
            // X and Y properties whether or not anything is selected. Unknown names, or a property
            // not yet captured, fire nothing.
            string propertyName = (string)e.Parameter;

            MenuProperty sourceProperty = null;
            switch (propertyName)
            {
                case "Name":
                    if (SelectedSurfaceItem != null)
                    {
                        if (MediaHelper.IsSurface(SelectedSurfaceItem.ItemType) == true)
                        {
                            sourceProperty = selectedSurfaceNameProperty;
                        }
                        else
                        {
                            sourceProperty = selectedSurfaceLayerNameProperty;
                        }
                    }
                    break;
                case "Width":
                    sourceProperty = selectedSurfaceItemCanvasResolutionXProperty;
                    break;
                case "Height":
                    sourceProperty = selectedSurfaceItemCanvasResolutionYProperty;
                    break;
                default:
                    break;
            }

            if (sourceProperty != null)
            {
                // The editor receives the source property plus two callbacks; calling them fires
                // the cancel or end-edit event, the same cancel event a selection change sends
                // through CancelSelectedSurfaceItemPropertyEdit.
                ContextExecutor.BeginFireEvent("SynergySettings.BeginEditProperty",
                    new ActionParameter("SourceProperty", sourceProperty),
                    new ActionParameter("CancelAction", (Action)(() => CancelSelectedSurfaceItemPropertyEdit())),
                    new ActionParameter("FinishAction", (Action)(() => FinishedSelectedSurfaceItemPropertyEdit())));
            }
        }

        private void CancelSelectedSurfaceItemPropertyEdit()
        {
            ContextExecutor.BeginFireEvent("SynergySettings.CancelEditProperty");
        }

        private void FinishedSelectedSurfaceItemPropertyEdit()
        {
            ContextExecutor.BeginFireEvent("SynergySettings.EndEditProperty");
        }

        #endregion
        #endregion
        #region Editable Properties

        public TitanNetNodeViewModel SelectedMediaServer
        {
            get { return (TitanNetNodeViewModel)GetValue(SelectedMediaServerProperty); }
            set { SetValue(SelectedMediaServerProperty, value); }
        }

        /// <summary>
        /// A WPF default value is one object shared by every instance that has not set its own
        /// value. This control assigns its own SelectedMediaServer in the constructor, so its
        /// SyncData calls and the Info reset in Dispose act on that instance only.
        /// </summary>
        public static readonly DependencyProperty SelectedMediaServerProperty = DependencyProperty.Register(
            nameof(SelectedMediaServer), typeof(TitanNetNodeViewModel), typeof(SynergySettings), new UIPropertyMetadata(new TitanNetNodeViewModel()));

        /// <summary>
        /// The media server node device id currently bound to the output.
        /// </summary>
        public string SelectedMediaServerIdentifier
        {
            get { return (string)GetValue(SelectedMediaServerIdentifierProperty); }
            set { SetValue(SelectedMediaServerIdentifierProperty, value); }
        }

        /// <summary>
        /// Defaults to an empty string, which FillMediaServers reads as no server chosen and
        /// BeginFillUnmatchedSurfaces reads as nothing to fetch.
        /// </summary>
        public static readonly DependencyProperty SelectedMediaServerIdentifierProperty = DependencyProperty.Register(
            nameof(SelectedMediaServerIdentifier), typeof(string), typeof(SynergySettings), new UIPropertyMetadata(string.Empty));

        #endregion
        #region Commands

        public static RoutedUICommand SelectMediaServerNode = new RoutedUICommand("SelectMediaServerNode", "SelectMediaServerNode", typeof(SynergySettings));

        private void SelectMediaServerNodeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Tapping a server always selects it with a refresh. If a surface, or a layer's
            // surface, is selected, it is pushed to the whole server with outputIndex -1 rather
            // than to one output as SelectOutputExecuted does, and the selection is cleared.
            // Without DeveloperMode a software-version mismatch sends the mismatch event instead;
            // with no surface selected nothing further happens.
            var source = ((SynergySettingsServerViewModel)e.Parameter);
            SelectMediaServer(source, true);

            int selectedSurface = GetSelectedSurfaceId();
            if (selectedSurface > 0)
            {
                if (source.Info.IsMatchingSoftwareVersion || DeveloperMode)
                {
                    ContextExecutor.BeginFireEvent(PushSurfaceEventId,
                        new ActionParameter("surfaceId", selectedSurface),
                        new ActionParameter("serverDeviceId", source.Info.Id),
                        new ActionParameter("outputIndex", -1));
                    ClearSurfaceItemSelection();
                }
                else
                {
                    ClearSurfaceItemSelection();
                    ContextExecutor.BeginFireEvent("TitanNetControl.MismatchedSoftwareClaimAttempt",
                        new ActionParameter("nodeName", source.Info.ComputerName),
                        new ActionParameter("nodeVersion", source.Info.SoftwareVersion.ToString()));
                }
            }
        }

        /// <summary>
        /// Reports the selected node as the current SelectedMediaServerIdentifier.
        /// </summary>
        protected override string GetSelectedNodeId()
        {
            return SelectedMediaServerIdentifier;
        }

        /// <summary>
        /// The server model currently flagged IsSelected, kept so the flag can be cleared on it
        /// when selection moves; null until the first selection.
        /// </summary>
        private SynergySettingsServerViewModel SelectedMediaServerModel;
        private void SelectMediaServer(SynergySettingsServerViewModel model, bool refresh)
        {
            // Updates the id, the node view model and the IsSelected flags, in that order. Any
            // armed unmatched-surface link is cancelled because it came from the previous server's
            // unmatched list. model must not be null.
            SelectedMediaServerIdentifier = model.DeviceId;
            SelectedMediaServer.SyncData(model.Info, LoggingController);

            if (SelectedMediaServerModel != null)
            {
                SelectedMediaServerModel.IsSelected = false;
            }
            SelectedMediaServerModel = model;
            SelectedMediaServerModel.IsSelected = true;

            CancelUnmatchedLink();

            // With refresh, only the selected node is refreshed through DmxController and the
            // unmatched list is reloaded. Timeout and communication failures are logged as
            // warnings, so the selection still stands when the server cannot be reached.
            if (refresh)
            {
                try
                {
                    if (DmxController != null && !string.IsNullOrEmpty(SelectedMediaServerIdentifier))
                    {
                        // Refresh just the selected node
                        DmxController.RefreshTitanNetNodeAsync(SelectedMediaServerIdentifier);
                    }

                    // Also refresh the unmatched surface list, which will show registered surfaces on the selected server
                    BeginFillUnmatchedSurfaces();
                }
                catch (TimeoutException ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Warning);
                }
                catch (System.ServiceModel.CommunicationException ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Warning);
                }
            }
        }

        public static RoutedUICommand SelectOutput = new RoutedUICommand("SelectOutput", "SelectOutput", typeof(SynergySettings));

        private void SelectOutputExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // An output carries its server model and its Index. The server is selected first;
            // then, if versions match or DeveloperMode is on, a selected surface is pushed to that
            // output index. A version mismatch clears the selection and fires the mismatch event
            // even when no surface was selected, unlike SelectMediaServerNodeExecuted.
            var source = e.Parameter as SynergySettingsServerOutputViewModel;
            if (source != null && source.MediaServerModel != null && source.MediaServerModel.Info != null)
            {
                SelectMediaServer(source.MediaServerModel, true);

                if (source.MediaServerModel.Info.IsMatchingSoftwareVersion || DeveloperMode)
                {
                    int selectedSurface = GetSelectedSurfaceId();
                    if (selectedSurface > 0)
                    {
                        ContextExecutor.BeginFireEvent(PushSurfaceEventId,
                            new ActionParameter("surfaceId", selectedSurface),
                            new ActionParameter("serverDeviceId", source.MediaServerModel.Info.Id),
                            new ActionParameter("outputIndex", source.Index));
                        ClearSurfaceItemSelection();
                    }
                }
                else
                {
                    ClearSurfaceItemSelection();
                    ContextExecutor.BeginFireEvent("TitanNetControl.MismatchedSoftwareClaimAttempt",
                        new ActionParameter("nodeName", source.MediaServerModel.Info.ComputerName),
                        new ActionParameter("nodeVersion", source.MediaServerModel.Info.SoftwareVersion.ToString()));
                }
            }
        }

        public static readonly DependencyProperty ViewAddPaneProperty = DependencyProperty.Register(
            nameof(ViewAddPane), typeof(bool), typeof(SynergySettings), new UIPropertyMetadata(false));

        public bool ViewAddPane
        {
            get { return (bool)GetValue(ViewAddPaneProperty); }
            set { SetValue(ViewAddPaneProperty, value); }
        }

        public static RoutedUICommand AddSurfaceItem = new RoutedUICommand("AddSurfaceItem", "AddSurfaceItem", typeof(SynergySettings));

        private void AddSurfaceItemExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var surfaceItemType = (TitanSurfaceItemType)e.Parameter;

            // Screen, ModularLED and Projector create a surface. Layer needs a selected surface, or a selected layer
            // whose surface is then used. Other types do nothing, and the add pane closes in every
            // case.
            switch (surfaceItemType)
            {
                case TitanSurfaceItemType.Screen:
                case TitanSurfaceItemType.ModularLED:
                case TitanSurfaceItemType.Projector:
                    ContextExecutor.BeginFireEvent(CreateSurfaceEventId, new ActionParameter("surfaceItemType", surfaceItemType));
                    break;
                case TitanSurfaceItemType.Layer:
                    int selectedSurface = GetSelectedSurfaceId();
                    if (selectedSurface > 0)
                    {
                        ContextExecutor.BeginFireEvent(CreateSurfaceLayerEventId, new ActionParameter("surfaceId", selectedSurface));
                    }
                    break;
                default:
                    break;
            }

            ViewAddPane = false;
        }

        /// <summary>
        /// Event names shared by the command handlers and RegisterInterface, which registers each
        /// of these constants.
        /// </summary>
        private const string SelectSurfaceItemEventId = "SynergySettings.SelectSurfaceItem";
        private const string CreateSurfaceEventId = "SynergySettings.CreateSurface";
        private const string CreateSurfaceLayerEventId = "SynergySettings.CreateLayer";
        private const string DeleteSurfaceItemEventId = "SynergySettings.Item.Delete";
        private const string ClearSelectedSurfaceItemEventId = "SynergySettings.Item.Clear";
        private const string SetSurfaceItemPropertyEventId = "SynergySettings.Item.SetProperty";
        private const string PushSurfaceEventId = "SynergySettings.Surface.Push";
        private const string LinkSurfaceEventId = "SynergySettings.Surface.Link";
        private const string UnlinkSurfaceEventId = "SynergySettings.Surface.Unlink";
        private const string PullSurfacesEventId = "SynergySettings.Surface.PullFromServer";

        public static RoutedUICommand CloseAddPane = new RoutedUICommand("CloseAddPane", "CloseAddPane", typeof(SynergySettings));

        private void CloseAddPaneExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ViewAddPane = false;
        }

        private void DeleteSurfaceItemExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The delete event carries the item's type and handle. IsSelected is cleared on the
            // view model and SelectedSurfaceItem is then set to null, whose setter also clears the
            // handle's flag; unlike ClearSurfaceItemSelection, no clear-selection event is fired
            // here.
            if (SelectedSurfaceItem != null)
            {
                ContextExecutor.BeginFireEvent(DeleteSurfaceItemEventId,
                    new ActionParameter("surfaceItemType", SelectedSurfaceItem.ItemType),
                    new ActionParameter("surfaceItemHandle", SelectedSurfaceItem.ItemHandle));

                SelectedSurfaceItem.IsSelected = false;
                SelectedSurfaceItem = null;
            }
        }

        /// <summary>
        /// Defaults to true, so unmatched surfaces and their connection lines are shown until
        /// turned off.
        /// </summary>
        public static readonly DependencyProperty ShowUnmatchedSurfacesProperty = DependencyProperty.Register(
            nameof(ShowUnmatchedSurfaces), typeof(bool), typeof(SynergySettings), new UIPropertyMetadata(true, new PropertyChangedCallback(OnShowUnmatchedSurfacePropertyChanged)));

        public bool ShowUnmatchedSurfaces
        {
            get { return (bool)GetValue(ShowUnmatchedSurfacesProperty); }
            set { SetValue(ShowUnmatchedSurfacesProperty, value); }
        }

        private static void OnShowUnmatchedSurfacePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Recolours every unmatched surface, disarms any pending link and redraws connections,
            // since unmatched lines exist only while this flag is on; the new value is then
            // written back to the matching action parameter when Properties holds one.
            SynergySettings view = (SynergySettings)obj;
            var showUnmatchedSurfaces = (bool)e.NewValue;

            foreach (var surface in view.UnmatchedSurfaces)
            {
                surface.UpdateColour(showUnmatchedSurfaces);
            }

            view.CancelUnmatchedLink();
            view.FillTitanSurfaceOutputConnections();

            if (view.Properties.TryGetValue("ShowUnmatchedSurfaces", out ActionParameter parameter))
            {
                // Update the value in the properties so we display selected correctly when returning to the control.
                parameter.SetValue(showUnmatchedSurfaces, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.User, false);
            }
        }

        public static RoutedUICommand PullUnmatchedSurface = new RoutedUICommand("PullUnmatchedSurface", "PullUnmatchedSurface", typeof(SynergySettings));

        private void PullUnmatchedSurfaceExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Pulls surfaces from the given server when versions match or DeveloperMode is on,
            // otherwise reports the mismatch; either way that server becomes selected with a
            // refresh. The unmatched list is reloaded at the end even when the parameter is not a
            // server model.
            if (e.Parameter is SynergySettingsServerViewModel source)
            {
                if (source.Info.IsMatchingSoftwareVersion || DeveloperMode)
                {
                    ContextExecutor.BeginFireEvent(PullSurfacesEventId, new ActionParameter("serverDeviceId", source.DeviceId));
                }
                else
                {
                    ContextExecutor.BeginFireEvent("TitanNetControl.MismatchedSoftwareClaimAttempt",
                        new ActionParameter("nodeName", source.Info.ComputerName),
                        new ActionParameter("nodeVersion", source.Info.SoftwareVersion.ToString()));
                }

                SelectMediaServer(source, true);
            }

            BeginFillUnmatchedSurfaces();
        }

        public static readonly DependencyProperty LinkUnmatchedInProgressProperty = DependencyProperty.Register(
            nameof(LinkUnmatchedInProgress), typeof(bool), typeof(SynergySettings), new UIPropertyMetadata(false));

        public bool LinkUnmatchedInProgress
        {
            get { return (bool)GetValue(LinkUnmatchedInProgressProperty); }
            set { SetValue(LinkUnmatchedInProgressProperty, value); }
        }

        public static RoutedUICommand BeginLinkUnmatchedSurface = new RoutedUICommand("BeginLinkUnmatchedSurface", "BeginLinkUnmatchedSurface", typeof(SynergySettings));

        private void BeginLinkUnmatchedSurfaceExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Works as a toggle. When idle, the tapped unmatched surface is armed and highlighted,
            // and the surface selection is cleared so the next selected surface becomes the link
            // target through OnSelectedSurfaceItemChanged. Tapping the armed surface again
            // cancels, and tapping another moves the highlight to it. The flag is set before
            // ClearSurfaceItemSelection, and that change to null never completes a link.
            var source = (SynergySettingsUnmatchedSurfaceViewModel)e.Parameter;

            if (!LinkUnmatchedInProgress)
            {
                UnmatchedSurfaceToLink = source;
                UnmatchedSurfaceToLink.IsSelected = true;

                LinkUnmatchedInProgress = true;
                ClearSurfaceItemSelection();
            }
            else
            {
                if (UnmatchedSurfaceToLink != null)
                {
                    if (UnmatchedSurfaceToLink == source)
                    {
                        CancelUnmatchedLink();
                    }
                    else
                    {
                        UnmatchedSurfaceToLink.IsSelected = false;

                        UnmatchedSurfaceToLink = source;
                        UnmatchedSurfaceToLink.IsSelected = true;
                        LinkUnmatchedInProgress = true;
                    }
                }
                else
                {
                    // The flag was set with no armed surface, so it is only reset.
                    LinkUnmatchedInProgress = false;
                }
            }
        }

        /// <summary>
        /// Returns the link flow to idle: the armed surface's highlight is cleared and both the
        /// reference and the flag are reset. It can be called when nothing is armed.
        /// </summary>
        private void CancelUnmatchedLink()
        {
            if (UnmatchedSurfaceToLink != null)
            {
                UnmatchedSurfaceToLink.IsSelected = false;
            }

            UnmatchedSurfaceToLink = null;
            LinkUnmatchedInProgress = false;
        }

        private SynergySettingsUnmatchedSurfaceViewModel UnmatchedSurfaceToLink;
        /// <summary>
        /// Completes an armed link against the selected surface, with a layer resolving to its
        /// surface, on the selected server. The finally block always disarms the link, so each
        /// armed link is consumed by one selection even when no surface id is available or the
        /// versions differ. ClearSurfaceItemSelection here sets the selection to null, so the
        /// change callback runs again but does not re-enter this method.
        /// </summary>
        private void LinkUnmatchedSurface()
        {
            try
            {
                if (UnmatchedSurfaceToLink != null && !string.IsNullOrEmpty(SelectedMediaServerIdentifier))
                {
                    if (SelectedMediaServer.Info.IsMatchingSoftwareVersion || DeveloperMode)
                    {
                        int selectedSurface = GetSelectedSurfaceId();
                        if (selectedSurface > 0)
                        {
                            ContextExecutor.BeginFireEvent(LinkSurfaceEventId,
                                new ActionParameter("serverDeviceId", SelectedMediaServerIdentifier),
                                new ActionParameter("surfaceId", selectedSurface),
                                new ActionParameter("unmatchedSurface", UnmatchedSurfaceToLink.Info));
                            ClearSurfaceItemSelection();
                        }
                    }
                    else
                    {
                        ClearSurfaceItemSelection();
                        ContextExecutor.BeginFireEvent("TitanNetControl.MismatchedSoftwareClaimAttempt",
                            new ActionParameter("nodeName", SelectedMediaServer.Info.ComputerName),
                            new ActionParameter("nodeVersion", SelectedMediaServer.Info.SoftwareVersion.ToString()));
                    }
                }
            }
            finally
            {
                CancelUnmatchedLink();
            }
        }

        public static RoutedUICommand LinkUnmatchedSurfaceToNewSurface = new RoutedUICommand("LinkUnmatchedSurfaceToNewSurface", "LinkUnmatchedSurfaceToNewSurface", typeof(SynergySettings));

        private void LinkUnmatchedSurfaceToNewSurfaceExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Uses the same checks as LinkUnmatchedSurface but needs no selected surface:
                // surfaceId is sent as 0, the value GetSelectedSurfaceId returns when nothing is
                // selected. The finally block disarms the link in every case, including when
                // nothing was armed.
                if (UnmatchedSurfaceToLink != null && !string.IsNullOrEmpty(SelectedMediaServerIdentifier))
                {
                    if (SelectedMediaServer.Info.IsMatchingSoftwareVersion || DeveloperMode)
                    {
                        ContextExecutor.BeginFireEvent(LinkSurfaceEventId,
                            new ActionParameter("serverDeviceId", SelectedMediaServerIdentifier),
                            new ActionParameter("surfaceId", 0),
                            new ActionParameter("unmatchedSurface", UnmatchedSurfaceToLink.Info));
                    }
                    else
                    {
                        ContextExecutor.BeginFireEvent("TitanNetControl.MismatchedSoftwareClaimAttempt",
                            new ActionParameter("nodeName", SelectedMediaServer.Info.ComputerName),
                            new ActionParameter("nodeVersion", SelectedMediaServer.Info.SoftwareVersion.ToString()));
                    }
                }
            }
            finally
            {
                CancelUnmatchedLink();
            }
        }

        public static RoutedUICommand UnassignSurface = new RoutedUICommand("UnassignSurface", "UnassignSurface", typeof(SynergySettings));

        private void UnassignSurfaceExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Fires the unlink event for the selected surface, or for the surface that owns a
            // selected layer, then clears the selection; with nothing selected it does nothing.
            int selectedSurface = GetSelectedSurfaceId();
            if (selectedSurface > 0)
            {
                ContextExecutor.BeginFireEvent(UnlinkSurfaceEventId, new ActionParameter("surfaceId", selectedSurface));
                ClearSurfaceItemSelection();
            }
        }

        public static readonly DependencyProperty SurfaceAssignmentInProgressProperty = DependencyProperty.Register(
            nameof(SurfaceAssignmentInProgress), typeof(bool), typeof(SynergySettings), new UIPropertyMetadata(false));

        /// <summary>
        /// Mirrors the SurfaceAssignmentInProgress property received in OnPropertyChanged.
        /// </summary>
        public bool SurfaceAssignmentInProgress
        {
            get { return (bool)GetValue(SurfaceAssignmentInProgressProperty); }
            set { SetValue(SurfaceAssignmentInProgressProperty, value); }
        }

        public static RoutedUICommand OpenSynergyFixtures = new RoutedUICommand("OpenSynergyFixtures", "OpenSynergyFixtures", typeof(SynergySettings));

        private void OpenSynergyFixturesExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ContextExecutor.BeginFireEvent("SynergySettings.OpenSynergyFixtures");
        }

        public static RoutedUICommand OpenServerDeveloperMenu = new RoutedUICommand("OpenServerDeveloperMenu", "OpenServerDeveloperMenu", typeof(SynergySettings));

        private void OpenServerDeveloperMenuExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // A parameter that is not a server model is ignored; the event carries the server's
            // device id, name and claimed state.
            var item = e.Parameter as SynergySettingsServerViewModel;
            if(item != null)
            {
                ContextExecutor.BeginFireEvent("SynergySettings.OpenServerDeveloperMenu",
                    new ActionParameter("serverDeviceId", item.DeviceId),
                    new ActionParameter("serverName", item.Name),
                    new ActionParameter("isClaimed", item.IsClaimed));
            }
        }

        #endregion
        #endregion

        // Convenience structure for data store and sync to
        private sealed class MediaConnectionInfo
        {
            /// <summary>
            /// Surface is typed as the shared base so one list can hold both assigned Titan
            /// surfaces and unmatched surfaces. ServerConnectible is either a server model or one
            /// of its outputs, depending on whether the surface lists output indices.
            /// </summary>
            public SynergySettingsSurfaceViewModelBase Surface;
            public SynergySettingsConnectibleItemViewModel ServerConnectible;
            public bool IsHealthy;
        }

        /// <summary>
        /// Scroll viewers driven by the tied scroll bar; the media-server one is found only after
        /// its list loads, and either stays null if the template lacks it.
        /// </summary>
        private ScrollViewer mediaServerScroller;
        private ScrollViewer surfaceScroller;
        /// <summary>
        /// Latest context surface and layer received in OnPropertyChanged; each one's null case
        /// checks the other, so clearing one does not drop a selection still held through the
        /// other.
        /// </summary>
        private TitanSurfaceHandle ContextSurface;
        private FixtureHandle ContextLayer;
    }
}
