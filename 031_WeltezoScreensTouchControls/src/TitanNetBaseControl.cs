/*
 * Drives a touch screen for assigning DMX lines to network processing nodes and for showing each
 * node's modules and DMX nodes. Data comes in through Properties: a DmxController plus node and
 * line information. These are turned into view model collections (TitanNetNodes, DmxLines,
 * Modules, LineNodeConnections) and linked through SelectedTitanNetNode and ContextModule. Once a
 * node is selected, FillModules starts a three-second timer. On each tick it queues a controller
 * update on workQueue, then runs UpdateViewModels on the UI thread to rebuild connections,
 * per-line nodes and error highlights. User commands fire named events on ContextExecutor, and
 * some carry a finish action that clears the line selection and refreshes again.
 */
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.Controls.Dmx;
using Weltezo.Titan.Controllers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Wintellect.PowerCollections;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Subclasses may override RegisterInterface, FillTitanNetNodes, UpdateViewModels,
    /// PropertiesChanged and OnSelectedTitanNetNodeChanged, so each of these is part of the refresh
    /// chain and must keep calling the steps the base version calls.
    /// </summary>
    public class TitanNetBaseControl : SkinableScreenControl
    {
        #region Member vars

        /// <summary>
        /// Three-second refresh timer. It is created stopped and only started by FillModules once a
        /// node is selected; Dispose stops it.
        /// </summary>
        private DispatcherTimer pollNodeInfo;
        private ListBox titanNetLinesList;
        /// <summary>
        /// Set only while AfterLinesAction clears the list selection, so
        /// TitanNetLinesList_SelectionChanged ignores the SelectionChanged events that the clear
        /// raises.
        /// </summary>
        private bool clearingTitanNetLinesList;
        /// <summary>
        /// Scroll viewers inside the line list and node list templates. Both are found after their
        /// lists load, and both follow PART_TiedScrollBar.
        /// </summary>
        private ScrollViewer lineScroller;
        private ScrollViewer nodeScroller;
        /// <summary>
        /// Highest line count the control will build. Line numbers outside 0 to 1023 are ignored,
        /// and CreateLines refuses any count above this.
        /// </summary>
        private const int HardLineLimit = 1024;
        /// <summary>
        /// Lets the ShowOverview property set ViewMode only the first time it appears, so later
        /// property updates do not override a mode the user chose.
        /// </summary>
        private bool startupModeSet;
        IEnumerable<AcwDfeNodeInformation> nodeInfo;
        IEnumerable<AcwLineInformation> lineInfo;
        DmxController dmxController;
        /// <summary>
        /// Replaced through Provider, whose setter disposes the previous instance first.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();
        /// <summary>
        /// Background queue used by FillTitanNetNodes. Exceptions escaping its work items are
        /// logged through workQueue_UnhandledException.
        /// </summary>
        protected InvokeQueue workQueue = new InvokeQueue();
        #endregion

        #region Constructor

        /// <summary>
        /// Builds every collection before anything can fill it, binds the routed commands, and
        /// creates the polling timer without starting it.
        /// </summary>
        public TitanNetBaseControl()
            : base()
        {
            DmxLines = new AutoGrowCollection<DmxLineViewModel>();
            // Lines created on demand by the collection get whatever controller is current at
            // creation time; existing lines are updated by the DmxController setter instead.
            DmxLines.SetObjectFactory = (i) => new DmxLineViewModel(i) { Controller = DmxController };
            LineNodeConnections = new ObservableCollection<ConnectionViewModel>();
            workQueue.UnhandledException += workQueue_UnhandledException;
            AvailableNodes = new ObservableCollection<DmxNodeViewModel>();
            // Catches SelectionChanged bubbling from any selector in the template;
            // OnEditPropertyChanged filters it down to ListView property edits.
            AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(OnEditPropertyChanged));
            this.CommandBindings.Add(new CommandBinding(SelectTitanNetNode, SelectTitanNetNodeExecuted));
            CommandBindings.Add(new CommandBinding(DisplayOverview, DisplayOverviewExecuted));
            CommandBindings.Add(new CommandBinding(DisplayNodeDmx, DisplayNodeDmxExecuted));
            CommandBindings.Add(new CommandBinding(AssignLinesToTitanNetNode, AssignLinesToTitanNetNodeExecuted));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, OpenCommandExecuted));
            CommandBindings.Add(new CommandBinding(ReleaseTitanNetNode, ReleaseTitanNetNodeExecuted));
            CommandBindings.Add(new CommandBinding(WipeMediaNodeShowCommand, WipeMediaNodeShowExecuted));
            CommandBindings.Add(new CommandBinding(SelectVersionCommand, SelectVersionExecuted));
            CommandBindings.Add(new CommandBinding(ToggleNdiPreviewsCommand, ToggleNdiPreviewsExecuted));
            Modules = new ObservableCollection<DmxModuleViewModel>();
            TitanNetNodes = new ObservableCollection<TitanNetNodeViewModel>();
            pollNodeInfo = new DispatcherTimer();
            pollNodeInfo.Interval = new System.TimeSpan(0, 0, 3);
            pollNodeInfo.Tick += new System.EventHandler(pollArtNet_Tick);
            // Runs during construction, so overrides execute before any subclass constructor body
            // has run.
            RegisterInterface();
        }

        /// <summary>
        /// Registers the named events this control fires, but only when a static executor exists;
        /// without one, nothing is registered here.
        /// </summary>
        protected virtual void RegisterInterface()
        {
            if (ActionProvider.Executor != null)
            {
                Provider.TryRegisterEvent("TitanNetControl.OpenEventLog");
                Provider.TryRegisterEvent("TitanNetControl.ReleaseNode");
                Provider.TryRegisterEvent("TitanNetControl.WipeMediaNodeShow");
                Provider.TryRegisterEvent("TitanNetControl.TitanNetLinesSelected");
                Provider.TryRegisterEvent("TitanNetControl.AssignLinesToProcessingNode");
                Provider.TryRegisterEvent("TitanNetControl.SelectVersion");
                Provider.TryRegisterEvent("TitanNetControl.MismatchedSoftwareClaimAttempt");
                Provider.TryRegisterEvent("TitanNetControl.SetAutoNdiPreviews");
            }
        }

        #endregion

        #region ClearDmxLinesActionMode

        /// <summary>
        /// Dependency property for the clear-lines action mode, default ActionMode.None. Nothing
        /// else in this class reads it.
        /// </summary>
        public ActionMode ClearDmxLinesActionMode
        {
            get { return (ActionMode)GetValue(ClearDmxLinesActionModeProperty); }
            set { SetValue(ClearDmxLinesActionModeProperty, value); }
        }

        public static readonly DependencyProperty ClearDmxLinesActionModeProperty =
            DependencyProperty.Register("ClearDmxLinesActionMode", typeof(ActionMode), typeof(TitanNetBaseControl),
              new UIPropertyMetadata(ActionMode.None));

        #endregion

        #region TitanNetLinesList

        /// <summary>
        /// Swapping the list moves the SelectionChanged subscription from the old list to the new
        /// one, so only the current template part drives line-selection events. Setting null, as
        /// Dispose does, just detaches.
        /// </summary>
        protected ListBox TitanNetLinesList
        {
            get { return titanNetLinesList; }
            set
            {
                if (titanNetLinesList != value)
                {
                    if (titanNetLinesList != null)
                    {
                        titanNetLinesList.SelectionChanged -= TitanNetLinesList_SelectionChanged;
                    }

                    titanNetLinesList = value;

                    if (titanNetLinesList != null)
                    {
                        titanNetLinesList.SelectionChanged += TitanNetLinesList_SelectionChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Turns a user selection of lines into a TitanNetLinesSelected event carrying the line
        /// numbers. The unassign flag is true when at least one selected line already has an
        /// assigned node. An empty selection fires nothing.
        /// </summary>
        private void TitanNetLinesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!clearingTitanNetLinesList)
            {
                var selection = TitanNetLinesList.SelectedItems.Cast<DmxLineViewModel>();
                var lines = selection.Select(m => m.Line).ToList();

                if (lines.Count > 0)
                {
                    var unassign = selection.Any(m => m.Info != null && !String.IsNullOrEmpty(m.Info.AssignedNodeId));

                    this.ContextExecutor.FireEvent("TitanNetControl.TitanNetLinesSelected",
                      new ActionParameter("lines", lines),
                      new ActionParameter("unassign", unassign),
                      new ActionParameter("finishAction", new System.Action(() =>
                      {
                          Dispatcher.Invoke(new System.Action(() =>
                          {
                              AfterLinesAction();
                          }));
                      })));
                }
            }
        }

        #endregion

        #region OnApplyTemplate

        /// <summary>
        /// Finds the named template parts, ties their scrolling together, then fills modules, lines
        /// and node connections for the current data. Any exception is logged rather than thrown,
        /// which leaves the control partly populated.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();
                TitanNetLinesList = Template.FindName("PART_TitanNetLineList", this) as ListBox;

                if (TitanNetLinesList != null)
                {
                    // The scroll viewer is taken on Loaded because the list's visual tree is not
                    // built yet when the template is applied.
                    TitanNetLinesList.Loaded += (o, e) =>
                    {
                        lineScroller = TitanNetLinesList.GetVisualChild<ScrollViewer>();
                    };
                }

                ItemsControl nodeList = Template.FindName("PART_TitanNetNodeList", this) as ItemsControl;

                if (nodeList != null)
                {
                    nodeList.Loaded += (o, e) =>
                    {
                        nodeScroller = nodeList.GetVisualChild<ScrollViewer>();
                    };
                }

                ScrollBar scrollBar = Template.FindName("PART_TiedScrollBar", this) as ScrollBar;
                if (scrollBar != null)
                {
                    // The tied bar's value is used as a fraction of each list's scrollable height.
                    // For example, a value of 0.5 with a ScrollableHeight of 800 scrolls that list
                    // to offset 400, keeping both lists at the same relative position.
                    scrollBar.ValueChanged += (o, e) =>
                        {
                            if (lineScroller != null)
                            {
                                lineScroller.ScrollToVerticalOffset(lineScroller.ScrollableHeight * scrollBar.Value);
                            }

                            if (nodeScroller != null)
                            {
                                nodeScroller.ScrollToVerticalOffset(nodeScroller.ScrollableHeight * scrollBar.Value);
                            }
                        };
                }

                FillModules();
                FillDmxLines();
                FillConnectedAndAvailableDmxNodes();
            }
            catch (System.Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }
        #endregion

        #region ActionProvider

        /// <summary>
        /// Assigning a new provider disposes the old one, so the control owns whichever provider it
        /// holds.
        /// </summary>
        protected ActionProvider Provider
        {
            get { return actionProvider; }
            set
            {
                actionProvider?.Dispose();
                actionProvider = value;
            }
        }

        /// <summary>
        /// Forwards a property picked in a ListView as an edit request. It raises the node-property
        /// event while node properties are on display (the default), otherwise the module-property
        /// event when a context module exists. Any other selection source or item type is ignored.
        /// </summary>
        private void OnEditPropertyChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(e.OriginalSource is ListView lv))
            {
                return;
            }

            if (!(lv.SelectedItem is DmxPropertyViewModel dmxProperty))
            {
                return;
            }

            var param = new ActionParameter("propertyId", dmxProperty.Label);
            if (IsNodePropertiesOnDisplay)
            {
                this.ContextExecutor.FireEvent("TitanNetBaseControl.OnEditNodeProperty", param);
            }
            else if (ContextModule != null && dmxProperty != null)
            {
                this.ContextExecutor.FireEvent("TitanNetBaseControl.OnEditModuleProperty",
                    new ActionParameter("propertyId", dmxProperty.Label));
            }
        }
        #endregion

        #region Modules

        /// <summary>
        /// Modules of the selected node, synchronised in place by FillModules so that bound views
        /// keep the same collection instance.
        /// </summary>
        public ObservableCollection<DmxModuleViewModel> Modules
        {
            get { return (ObservableCollection<DmxModuleViewModel>)GetValue(ModulesProperty); }
            set { SetValue(ModulesProperty, value); }
        }

        public static readonly DependencyProperty ModulesProperty =
            DependencyProperty.Register("Modules", typeof(ObservableCollection<DmxModuleViewModel>),
            typeof(TitanNetBaseControl), new UIPropertyMetadata(null));

        /// <summary>
        /// Rebuilds Modules for the selected node and keeps the previous context module, if any, by
        /// matching its Id after the sync. It restores the module's properties-on-view flag, tells
        /// the controller the context module, fills available nodes and starts polling. With no
        /// selected node it only clears ContextModule. Only CommunicationException is caught here.
        /// </summary>
        private void FillModules()
        {
            try
            {
                var displayProperties = false;

                if (SelectedTitanNetNode != null)
                {
                    // Stays -1 when no module was in context. After the sync the lookup then
                    // normally finds nothing and the controller's context module is cleared.
                    var selectedModuleId = -1;

                    if (ContextModule != null)
                    {
                        selectedModuleId = ContextModule.Info.Id;
                        displayProperties = ContextModule.ModulePropertiesOnView;
                    }

                    var modules = DmxController.Dmx.GetModules(SelectedTitanNetNode.DeviceId);
                    Modules.SyncModels(modules, (info, model) =>
                    {
                        model.Info = info;
                        // Every synced module starts with its properties hidden; only the restored
                        // context module gets its earlier flag back further down.
                        model.ModulePropertiesOnView = false;
                    });

                    if (modules != null)
                    {
                        foreach (var module in modules)
                        {
                            // One failing module search is logged as a warning and skipped so the
                            // other modules are still searched.
                            try
                            {
                                DmxController.Dmx.SearchForNodes(SelectedTitanNetNode.DeviceId, module.Id);
                            }
                            catch (System.Exception ex)
                            {
                                ExceptionManager.LogException(ex, TraceEventType.Warning);
                            }
                        }
                    }

                    ContextModule = Modules.FirstOrDefault((mod) => mod.Info.Id == selectedModuleId);

                    if (ContextModule != null)
                    {
                        ContextModule.ModulePropertiesOnView = displayProperties;
                        DmxController.SetContextModule(ContextModule.Info);
                    }
                    else
                    {
                        DmxController.SetContextModule(null);
                    }

                    FillAvailableNodes();

                    // Starting an already running DispatcherTimer has no effect, so calling
                    // FillModules again does not stack timers.
                    pollNodeInfo.Start();
                }
                else
                {
                    ContextModule = null;
                }
            }
            catch (CommunicationException ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Timer tick. It queues a node and line refresh and logs any error, so one failed poll
        /// does not stop later ticks.
        /// </summary>
        private void pollArtNet_Tick(object sender, System.EventArgs e)
        {
            try
            {
                FillTitanNetNodes();
            }
            catch (System.Exception ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Asks the controller for the selected node's available DMX nodes and spreads them over
        /// the modules. It requires SelectedTitanNetNode to be set whenever DmxController is not
        /// null.
        /// </summary>
        protected void FillAvailableNodes()
        {
            try
            {
                if (DmxController != null)
                {
                    var availableNodes = DmxController.AvailableNodes(SelectedTitanNetNode.DeviceId);
                    FillAvailableNodes(availableNodes);
                }
            }
            catch (CommunicationException ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Gives each module the available nodes whose type equals the module's type, ordered by
        /// name descending. A module with no nodes of its type, or every module when the list is
        /// null, has its node view models disposed and cleared.
        /// </summary>
        private void FillAvailableNodes(List<DmxNodeInformation> availableNodes)
        {

            IEnumerable<IGrouping<DmxNodeTypes, DmxNodeInformation>> typeNodes = null;

            if (availableNodes != null)
            {
                typeNodes = availableNodes.GroupBy((item) => item.Type);
            }

            foreach (var moduleView in Modules)
            {
                if (typeNodes != null)
                {
                    var nodes = typeNodes.FirstOrDefault((item) => item.Key == moduleView.Type);

                    if (nodes != null)
                    {
                        moduleView.Nodes.SyncModels(nodes.OrderByDescending((n) => n.Name), (info, model) =>
                        {
                            model.Info = info;
                        });
                    }
                    else
                    {
                        moduleView.Nodes.DisposeAndClear();
                    }
                }
                else
                {
                    moduleView.Nodes.DisposeAndClear();
                }
            }
        }

        #endregion

        #region DMX Lines

        /// <summary>
        /// Copies line information into DmxLines, growing the collection so that every in-range
        /// line number and every universe exists. It then hands each network node the rendered
        /// lines assigned to it. It does nothing while LineInfo is null, and it needs DmxController
        /// when LineInfo is set.
        /// </summary>
        private void FillDmxLines()
        {
            if (LineInfo != null)
            {
                foreach (var line in LineInfo)
                {
                    if (line.Number < HardLineLimit && line.Number >= 0)
                    {
                        CreateLines(line.Number + 1);
                        DmxLines[line.Number].Info = line;
                    }
                }

                var universeCount = DmxController.Dmx.UniverseCount;
                // Makes sure a line exists for every universe the DMX engine reports, even those
                // with no information yet.
                CreateLines(universeCount);

                var lineGroups = new Dictionary<TitanNetNodeViewModel, IEnumerable<AcwLineInformation>>();
                // Only rendered lines are grouped by assigned node id. Groups whose id matches no
                // known node are dropped.
                foreach (var lineGroup in LineInfo.Where(l => l.OutputRendered).GroupBy(l => l.AssignedNodeId))
                {
                    TitanNetNodeViewModel dfeNode = TitanNetNodes.FirstOrDefault(n => n.DeviceId == lineGroup.Key);
                    if (dfeNode != null)
                    {
                        lineGroups[dfeNode] = lineGroup;
                    }
                }

                foreach (var node in TitanNetNodes)
                {
                    IEnumerable<AcwLineInformation> lines = null;
                    // Nodes with no rendered lines get null, so UpdateSlots sees an empty
                    // assignment instead of keeping stale slots.
                    lineGroups.TryGetValue(node, out lines);
                    node.UpdateSlots(lines);
                }
            }
        }
        /// <summary>
        /// Ensures DmxLines can hold maxLines entries by assigning the last index. Assigning index
        /// maxLines - 1, which is at or past the current count, relies on DmxLines accepting it.
        /// Counts above HardLineLimit and counts already covered change nothing.
        /// </summary>
        private void CreateLines(int maxLines)
        {
            if (maxLines > HardLineLimit)
            {
                return;
            }

            if (DmxLines.Count < maxLines)
            {
                DmxLines[maxLines - 1] = new DmxLineViewModel(maxLines - 1) { Controller = DmxController };
            }
        }

        /// <summary>
        /// For every network node, collects its connected and available DMX nodes, indexes
        /// connected ones by DMX line, and feeds them to the lines and nodes. It then flags lines
        /// whose assigned node is unknown, unhealthy or in owner error, highlights those nodes, and
        /// refreshes selection flags. A communication failure for one node is logged and the rest
        /// continue.
        /// </summary>
        protected void FillConnectedAndAvailableDmxNodes()
        {
            // Maps a DMX line number to the DMX nodes on it. The false argument disallows
            // duplicate values under the same key.
            MultiDictionary<int, DmxNodeInformation> linesNodes = new MultiDictionary<int, DmxNodeInformation>(false);

            foreach (var node in TitanNetNodes)
            {
                try
                {
                    // From the below two calls, we would like the DmxNodeInformation for each node handling lines and
                    // the DmxNodeInformation for each Aggregation Layer node. Consolidate them into a single list
                    var allNodes = new List<DmxNodeInformation>();

                    var connectedNodes = DmxController.Dmx.GetDmxNodes(node.DeviceId, AcwDmxNodeFilter.Connected);
                    if (connectedNodes != null)
                    {
                        allNodes.AddRange(connectedNodes);
                        foreach (var lineNode in connectedNodes)
                        {
                            linesNodes.Add(lineNode.DmxLine, lineNode);
                        }
                    }

                    // We can fill out aggregation layer (a.k.a projected) node
                    // info with this call, but no line assignment information
                    var availableNodes = DmxController.Dmx.GetDmxNodes(node.DeviceId, AcwDmxNodeFilter.Available);
                    if (availableNodes != null)
                    {
                        allNodes.AddRange(availableNodes);
                    }

                    // The available list already fetched for the selected node is reused to
                    // refresh module contents, avoiding a second request.
                    if (SelectedTitanNetNode == node)
                    {
                        FillAvailableNodes(availableNodes);
                    }

                    node.UpdatePhysicalOutputs(allNodes);
                }
                catch (CommunicationException ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                }
            }

            if (linesNodes.Count > 0)
            {
                CreateLines(linesNodes.Keys.Max() + 1);
            }

            var troublesomeNodes = new HashSet<TitanNetNodeViewModel>();
            if (DmxLines != null)
            {
                foreach (var dLine in DmxLines)
                {
                    dLine.UpdateNodes(linesNodes[dLine.Line]);

                    if (dLine.Info != null && !string.IsNullOrEmpty(dLine.Info.AssignedNodeId))
                    {
                        string assignedDfeNodeId = dLine.Info.AssignedNodeId;
                        TitanNetNodeViewModel dfeNodeVM = GetDfeNodeViewModel(assignedDfeNodeId);
                        if (dfeNodeVM == null || !dfeNodeVM.IsHealthy || dfeNodeVM.OwnerError)
                        {
                            dLine.ErrorHighlight = true;
                            // Adds the node view model even when it is null (unknown node id);
                            // only matching nodes in TitanNetNodes get highlighted below.
                            troublesomeNodes.Add(dfeNodeVM);

                            // Skips the reset below so the error highlight stays on this line.
                            continue;
                        }
                    }

                    dLine.ErrorHighlight = false;
                }
            }

            // Run before node highlights are applied so that selection and line highlights reflect
            // the freshly updated lines.
            RefreshSelectedFlags();

            foreach (var node in TitanNetNodes)
            {
                node.ErrorHighlight = troublesomeNodes.Contains(node);
            }
        }

        /// <summary>
        /// Looks up a network node by device id, or returns null when it is not in TitanNetNodes.
        /// </summary>
        private TitanNetNodeViewModel GetDfeNodeViewModel(string dfeNodeId)
        {
            return TitanNetNodes.FirstOrDefault(n => n.DeviceId == dfeNodeId);
        }

        #endregion

        /// <summary>
        /// Only the "EventLog" parameter is recognised; any other value, including null, throws
        /// ArgumentException.
        /// </summary>
        private void OpenCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if ((string)e.Parameter == "EventLog")
            {
                this.ContextExecutor.FireEvent("TitanNetControl.OpenEventLog");
            }
            else
            {
                throw new System.ArgumentException("Unknown window type");
            }
        }

        #region Commands
        /// <summary>
        /// Static routed commands shared by every instance, exposed through getters. None of them
        /// is bound in this class.
        /// </summary>
        public static RoutedUICommand RemoveNodes
        {
            get { return removeNodesCommand; }
        }
        private static RoutedUICommand removeNodesCommand = new RoutedUICommand("RemoveNodes", "RemoveNodesCommand", typeof(TitanNetBaseControl));

        public static RoutedUICommand AddNode
        {
            get { return addNodeCommand; }
        }
        private static RoutedUICommand addNodeCommand = new RoutedUICommand("AddNode", "AddNodeCommnad", typeof(TitanNetBaseControl));


        public static RoutedUICommand DmxAction
        {
            get { return dmxActionCommand; }
        }
        private static RoutedUICommand dmxActionCommand = new RoutedUICommand("DmxAction", "DmxActionCommand", typeof(TitanNetBaseControl));


        public static RoutedUICommand Cancel
        {
            get { return cancelCommand; }
        }
        private static RoutedUICommand cancelCommand = new RoutedUICommand("Cancel", "CancelCommand", typeof(TitanNetBaseControl));

        public static RoutedUICommand ViewNode
        {
            get { return viewNodeCommand; }
        }
        private static RoutedUICommand viewNodeCommand = new RoutedUICommand("ViewNode", "ViewNodeCommand", typeof(TitanNetBaseControl));

        public static RoutedUICommand CloseViewNodeCommand
        {
            get { return closeViewNodeCommand; }
        }
        private static RoutedUICommand closeViewNodeCommand = new RoutedUICommand("CloseViewNode", "CloseViewNodeCommand", typeof(TitanNetBaseControl));

        #endregion

        #region Properties

        /// <summary>
        /// Property updates can arrive off the UI thread. They are applied directly when already on
        /// the dispatcher, otherwise queued with BeginInvoke so the caller does not wait.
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
                Dispatcher.BeginInvoke(new VoidHandler(PropertiesChanged));
            }
        }

        /// <summary>
        /// Reads the known keys from Properties. The order matters: DmxController is set before
        /// DfeLines, because applying line info reads the controller's universe count.
        /// </summary>
        protected virtual void PropertiesChanged()
        {
            if (Properties != null)
            {
                ActionParameter param;
                if (Properties.TryGetValue("LoggingController", out param))
                {
                    LoggingController = param.Value as EventLogController;
                }

                // A key with a non-controller value sets DmxController to null, which clears the
                // controller on every line.
                if (Properties.TryGetValue("DmxController", out param) && param != null)
                {
                    DmxController = param.Value as DmxController;
                }
                if (Properties.ContainsKey("MenuManager"))
                {
                    MenuManager = Properties["MenuManager"].Value as MenuManager;
                }
                if (Properties.TryGetValue("DfeNodes", out param))
                {
                    NodeInfo = param.Value as IEnumerable<AcwDfeNodeInformation>;
                }

                if (Properties.TryGetValue("DfeLines", out param))
                {
                    LineInfo = param.Value as IEnumerable<AcwLineInformation>;
                }
                // The first ShowOverview value picks DmxOverview when true and Node when false.
                // Later values are ignored because startupModeSet stays true.
                if (!startupModeSet && Properties.TryGetValue("ShowOverview", out param))
                {
                    startupModeSet = true;
                    ViewMode = (bool)Properties["ShowOverview"].Value ? TitanNetSettingsViewMode.DmxOverview : TitanNetSettingsViewMode.Node;

                }

                if (Properties.TryGetValue("DeveloperMode", out param))
                {
                    DeveloperMode = (bool)param.Value;
                }
            }
        }

        protected bool DeveloperMode { get; set; }

        /// <summary>
        /// Assigning a different sequence reference triggers OnDfeNodesChanged; assigning the same
        /// reference again does nothing.
        /// </summary>
        protected IEnumerable<AcwDfeNodeInformation> NodeInfo
        {
            get { return nodeInfo; }
            set
            {
                if (this.nodeInfo != value)
                {
                    this.nodeInfo = value;
                    OnDfeNodesChanged();
                }
            }
        }

        public EventLogController LoggingController { get; set; }

        /// <summary>
        /// Syncs TitanNetNodes from NodeInfo, leaving out nodes whose hardware identifiers contain
        /// "Media Engine". It keeps the selected node by device id, or falls back to the node with
        /// id "LocalDevice". It then spreads the nodes' connection offsets evenly around the centre
        /// of a 0 to 1 range.
        /// </summary>
        private void OnDfeNodesChanged()
        {
            if (TitanNetNodes != null)
            {
                TitanNetNodes.SyncModels(NodeInfo.Where(n => !n.GetHardwareIdentifiers().Contains("Media Engine")), (info, model) =>
                {
                    model.SyncData(info, LoggingController);
                });

                string selectedNodeId = SelectedTitanNetNode == null ? null : SelectedTitanNetNode.DeviceId;

                if (!string.IsNullOrEmpty(selectedNodeId))
                {
                    // If the previous id no longer exists, the selection becomes null.
                    SelectedTitanNetNode = TitanNetNodes.FirstOrDefault(n => n.DeviceId == selectedNodeId);
                }
                else
                {
                    SelectedTitanNetNode = TitanNetNodes.FirstOrDefault(n => n.DeviceId == "LocalDevice");
                }

                // Each node takes 1/(Count × 1.1) of the range and the row is centred. With 3
                // nodes, totalSpaces is 3.3, the start offset is (1 − 2/3.3)/2 ≈ 0.197, and the
                // offsets are about 0.197, 0.5 and 0.803. A single node sits at 0.5.
                double totalSpaces = TitanNetNodes.Count * 1.1;
                int ix = 0;
                double initialCenteringOffset = (1 - ((TitanNetNodes.Count - 1) / totalSpaces)) / 2;
                foreach (var node in TitanNetNodes)
                {
                    double offset = ((double)ix / totalSpaces) + initialCenteringOffset;
                    node.ConnectionOffset = offset;
                    ix++;
                }

            }
        }

        /// <summary>
        /// Assigning a different sequence reference rebuilds the line view models through
        /// FillDmxLines.
        /// </summary>
        public IEnumerable<AcwLineInformation> LineInfo
        {
            get { return lineInfo; }
            set
            {
                if (this.lineInfo != value)
                {
                    this.lineInfo = value;
                    OnDfeLinesChanged();
                }
            }
        }

        private void OnDfeLinesChanged()
        {
            FillDmxLines();
        }

        /// <summary>
        /// A new controller is pushed to every existing line and, when not null, triggers a queued
        /// node refresh. Setting the same instance again does nothing.
        /// </summary>
        public virtual DmxController DmxController
        {
            get { return dmxController; }
            set
            {
                if (this.dmxController != value)
                {
                    this.dmxController = value;

                    foreach (var line in DmxLines)
                    {
                        line.Controller = value;
                    }

                    if (this.dmxController != null)
                    {
                        FillTitanNetNodes();
                    }
                }
            }
        }

        public virtual MenuManager MenuManager { get; set; }

        #endregion

        #region DmxPromptDisplay

        /// <summary>
        /// Dependency property whose changes are reported as a PromptDisplayChanged event.
        /// </summary>
        public DmxPromptDisplay DmxPromptDisplay
        {
            get { return (DmxPromptDisplay)GetValue(DmxPromptDisplayProperty); }
            set { SetValue(DmxPromptDisplayProperty, value); }
        }

        public static readonly DependencyProperty DmxPromptDisplayProperty =
            DependencyProperty.Register("DmxPromptDisplay", typeof(DmxPromptDisplay), typeof(TitanNetBaseControl),
              new UIPropertyMetadata(DmxPromptDisplay.None, OnDmxPromptDisplayChanged));

        /// <summary>
        /// Fires the prompt-display event with the enum name as a string, and only when the new
        /// value is a DmxPromptDisplay.
        /// </summary>
        private static void OnDmxPromptDisplayChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            TitanNetBaseControl artCtrl = depObj as TitanNetBaseControl;

            if (artCtrl != null && e.NewValue != e.OldValue && (e.NewValue is DmxPromptDisplay))
            {
                artCtrl.ContextExecutor.FireEvent("TitanNetBaseControl.PromptDisplayChanged",
                    new ActionParameter("dmxPromptDisplay", ((DmxPromptDisplay)e.NewValue).ToString()));
            }
        }

        #endregion

        #region DmxLines

        /// <summary>
        /// One view model per line, indexed by line number. Dispose sets it to null, so later fills
        /// skip their line work.
        /// </summary>
        public AutoGrowCollection<DmxLineViewModel> DmxLines
        {
            get { return (AutoGrowCollection<DmxLineViewModel>)GetValue(DmxLinesProperty); }
            set { SetValue(DmxLinesProperty, value); }
        }

        public static readonly DependencyProperty DmxLinesProperty =
            DependencyProperty.Register("DmxLines", typeof(AutoGrowCollection<DmxLineViewModel>),
            typeof(TitanNetBaseControl), new UIPropertyMetadata(null));
        #endregion

        #region ContextNode

        public DmxNodeViewModel ContextNode
        {
            get { return (DmxNodeViewModel)GetValue(ContextNodeProperty); }
            set { SetValue(ContextNodeProperty, value); }
        }

        public static readonly DependencyProperty ContextNodeProperty =
            DependencyProperty.Register("ContextNode", typeof(DmxNodeViewModel),
            typeof(TitanNetBaseControl), new UIPropertyMetadata(null));
        #endregion

        #region ContextModule

        /// <summary>
        /// The wrapper moves the InfoChanged subscription from the old module to the new one around
        /// SetValue, so contextModule_InfoChanged only ever hears the current module.
        /// </summary>
        public DmxModuleViewModel ContextModule
        {
            get { return (DmxModuleViewModel)GetValue(ContextModuleProperty); }
            set
            {
                if (ContextModule != null)
                {
                    ContextModule.InfoChanged -= contextModule_InfoChanged;
                }

                SetValue(ContextModuleProperty, value);

                if (ContextModule != null)
                {
                    ContextModule.InfoChanged += contextModule_InfoChanged;
                }
            }
        }

        /// <summary>
        /// Does nothing in this class; it is the hook subclasses use to react when the context
        /// module's information changes.
        /// </summary>
        protected virtual void contextModule_InfoChanged(object sender, System.EventArgs e)
        {

        }

        public static readonly DependencyProperty ContextModuleProperty =
            DependencyProperty.Register("ContextModule", typeof(DmxModuleViewModel),
            typeof(TitanNetBaseControl), new UIPropertyMetadata(null));
        #endregion

        #region AvailableNodes

        public ObservableCollection<DmxNodeViewModel> AvailableNodes
        {
            get { return (ObservableCollection<DmxNodeViewModel>)GetValue(AvailableNodesProperty); }
            set { SetValue(AvailableNodesProperty, value); }
        }

        public static readonly DependencyProperty AvailableNodesProperty =
            DependencyProperty.Register("AvailableNodes", typeof(ObservableCollection<DmxNodeViewModel>),
            typeof(TitanNetBaseControl), new UIPropertyMetadata(null));

        #endregion

        #region IsNodePropertiesOnDisplay

        /// <summary>
        /// Defaults to true, so property edits are sent as node-property edits unless a view turns
        /// this off.
        /// </summary>
        public bool IsNodePropertiesOnDisplay
        {
            get { return (bool)GetValue(IsNodePropertiesOnDisplayProperty); }
            set { SetValue(IsNodePropertiesOnDisplayProperty, value); }
        }

        public static readonly DependencyProperty IsNodePropertiesOnDisplayProperty =
            DependencyProperty.Register("IsNodePropertiesOnDisplay", typeof(bool),
            typeof(TitanNetBaseControl),
            new UIPropertyMetadata(true));

        #endregion

        /// <summary>
        /// Saves DMX settings while the controller is still attached and logs any failure. It then
        /// detaches the controller, disposes lines with their nodes, available nodes and modules,
        /// detaches the line list, disposes the provider, stops polling and disposes the queue
        /// before the base dispose.
        /// </summary>
        public override void Dispose()
        {
            if (dmxController != null && dmxController.Dmx != null)
            {
                try
                {
                    dmxController.Dmx.SaveSettings();
                }
                catch (System.Exception ex)
                {
                    ExceptionManager.LogException(ex, TraceEventType.Error);
                }
            }

            // Clearing the controller also sets Controller to null on every line before the lines
            // are disposed.
            DmxController = null;

            if (DmxLines != null)
            {
                foreach (var dmxLine in DmxLines)
                {
                    foreach (var node in dmxLine.Nodes)
                    {
                        node.Dispose();
                    }

                    dmxLine.Dispose();
                }

                DmxLines = null;
            }

            if (AvailableNodes != null)
            {
                AvailableNodes.DisposeAndClear();
            }

            AvailableNodes = null;

            if (Modules != null)
            {
                Modules.DisposeAndClear();
            }

            Modules = null;

            TitanNetLinesList = null;
            Provider.Dispose();
            pollNodeInfo.Stop();

            if (workQueue != null)
            {
                workQueue.Dispose();
                workQueue = null;
            }

            base.Dispose();
        }

        #region TitanNetNodes

        public ObservableCollection<TitanNetNodeViewModel> TitanNetNodes
        {
            get { return (ObservableCollection<TitanNetNodeViewModel>)GetValue(TitanNetNodesProperty); }
            set { SetValue(TitanNetNodesProperty, value); }
        }

        public static readonly DependencyProperty TitanNetNodesProperty =
            DependencyProperty.Register("TitanNetNodes", typeof(ObservableCollection<TitanNetNodeViewModel>),
            typeof(TitanNetBaseControl), new UIPropertyMetadata(null));

        public ObservableCollection<ConnectionViewModel> LineNodeConnections
        {
            get { return (ObservableCollection<ConnectionViewModel>)GetValue(LineNodeConnectionsProperty); }
            set { SetValue(LineNodeConnectionsProperty, value); }
        }

        public static readonly DependencyProperty LineNodeConnectionsProperty =
            DependencyProperty.Register("LineNodeConnections", typeof(ObservableCollection<ConnectionViewModel>),
            typeof(TitanNetBaseControl), new UIPropertyMetadata(null));

        /// <summary>
        /// Queues the controller refresh under key 1 on workQueue instead of running it on the
        /// caller's thread. Both the timer tick and the line actions go through here.
        /// </summary>
        protected virtual void FillTitanNetNodes()
        {
            workQueue.UniqueInvoke(1, new VoidHandler(() => ProcessFillTitanNetNodes()));
        }

        /// <summary>
        /// Updates lines and nodes on the controller, then blocks on Dispatcher.Invoke until the
        /// view models are rebuilt on the UI thread.
        /// </summary>
        private void ProcessFillTitanNetNodes()
        {
            if (DmxController != null)
            {
                DmxController.UpdateLines();
                DmxController.UpdateDfeNodes();
            }

            this.Dispatcher.Invoke(new VoidHandler(() =>
            {
                UpdateViewModels();
            }));
        }

        /// <summary>
        /// Rebuilds the line-to-node connections from the current lines, then refreshes DMX nodes,
        /// error highlights and selection flags.
        /// </summary>
        protected virtual void UpdateViewModels()
        {
            LineNodeConnections.SyncModels(GetCurrentConnections(), (info, model) =>
            {
                model.Line = info.Line;
                model.Node = info.Node;
            });

            FillConnectedAndAvailableDmxNodes();
        }

        /// <summary>
        /// Lazily yields one connection for each line whose assigned node id matches a node in
        /// TitanNetNodes; lines without info or without a matching node are skipped.
        /// </summary>
        private IEnumerable<ConnectionInfo> GetCurrentConnections()
        {
            if (DmxLines != null)
            {
                foreach (var line in DmxLines)
                {
                    var connection = new ConnectionInfo();
                    connection.Line = line;
                    connection.Node = TitanNetNodes.FirstOrDefault(n => line.Info != null && n.DeviceId == line.Info.AssignedNodeId);

                    if (connection.Node != null)
                    {
                        yield return connection;
                    }
                }
            }
        }

        /// <summary>
        /// Pairs a line with the network node it is assigned to; used only as the source for
        /// syncing LineNodeConnections.
        /// </summary>
        private struct ConnectionInfo
        {
            public DmxLineViewModel Line;
            public TitanNetNodeViewModel Node;
        }
        #endregion

        #region Select Node Command

        /// <summary>
        /// Selecting through the command also asks the controller to refresh that node, which does
        /// not happen when SelectedTitanNetNode is set in other ways.
        /// </summary>
        private void SelectTitanNetNodeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            TitanNetNodeViewModel node = e.Parameter as TitanNetNodeViewModel;
            if (node != null)
            {
                SelectedTitanNetNode = node;
                RefreshNode(node);
            }
        }

        public static RoutedUICommand SelectTitanNetNode = new RoutedUICommand("Select TitanNet Node", "SelectTitanNetNode", typeof(TitanNetBaseControl));

        /// <summary>
        /// Requires a selected node; with none it throws NullReferenceException.
        /// </summary>
        protected virtual string GetSelectedNodeId()
        {
            return SelectedTitanNetNode.DeviceId;
        }

        public TitanNetNodeViewModel SelectedTitanNetNode
        {
            get { return (TitanNetNodeViewModel)GetValue(SelectedTitanNetNodeProperty); }
            set { SetValue(SelectedTitanNetNodeProperty, value); }
        }

        public static readonly DependencyProperty SelectedTitanNetNodeProperty =
            DependencyProperty.Register("SelectedTitanNetNode", typeof(TitanNetNodeViewModel), typeof(TitanNetBaseControl),
            new FrameworkPropertyMetadata(null, OnSelectedTitanNetNodeChanged));

        /// <summary>
        /// Static change callback; it forwards to the instance virtual so subclasses can extend the
        /// reaction.
        /// </summary>
        private static void OnSelectedTitanNetNodeChanged(
        DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TitanNetBaseControl control = (TitanNetBaseControl)d;
            TitanNetNodeViewModel oldValue = (TitanNetNodeViewModel)e.OldValue;
            TitanNetNodeViewModel newValue = control.SelectedTitanNetNode;
            control.OnSelectedTitanNetNodeChanged(oldValue, newValue);
        }

        /// <summary>
        /// A selection change refreshes flags first, then rebuilds modules for the new node (or
        /// clears ContextModule), then DMX nodes and highlights.
        /// </summary>
        protected virtual void OnSelectedTitanNetNodeChanged(TitanNetNodeViewModel oldSelectedTitanNetNode, TitanNetNodeViewModel newSelectedTitanNetNode)
        {
            RefreshSelectedFlags();
            FillModules();
            FillConnectedAndAvailableDmxNodes();
        }

        /// <summary>
        /// Starts an asynchronous refresh for nodes that have a device id. Timeouts and
        /// communication errors from starting it are logged as warnings.
        /// </summary>
        private void RefreshNode(TitanNetNodeViewModel node)
        {
            try
            {
                if (node != null && DmxController != null && !String.IsNullOrEmpty(node.DeviceId))
                {
                    DmxController.RefreshTitanNetNodeAsync(node.DeviceId);
                }
            }
            catch (TimeoutException ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
            catch (CommunicationException ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        #endregion

        #region Node Selection

        /// <summary>
        /// Marks exactly the selected node as selected, and highlights the lines assigned to that
        /// node's device id. With no selection, every flag becomes false.
        /// </summary>
        private void RefreshSelectedFlags()
        {
            if (TitanNetNodes != null)
            {
                foreach (var node in TitanNetNodes)
                {
                    node.Selected = (SelectedTitanNetNode != null && node == SelectedTitanNetNode);
                }
            }

            if (DmxLines != null)
            {
                foreach (var line in DmxLines)
                {
                    line.Highlighted = line.Info != null && SelectedTitanNetNode != null && line.Info.AssignedNodeId == SelectedTitanNetNode.DeviceId;
                }
            }
        }

        #endregion

        #region ViewMode

        public TitanNetSettingsViewMode ViewMode
        {
            get { return (TitanNetSettingsViewMode)GetValue(ViewModeProperty); }
            set { SetValue(ViewModeProperty, value); }
        }

        public static readonly DependencyProperty ViewModeProperty =
            DependencyProperty.Register("ViewMode",
            typeof(TitanNetSettingsViewMode),
            typeof(TitanNetBaseControl),
            new UIPropertyMetadata(TitanNetSettingsViewMode.Node));

        #endregion

        #region LineAssignmentInProgress

        /// <summary>
        /// True from the start of an assignment until AfterLinesAction runs.
        /// </summary>
        public bool LineAssignmentInProgress
        {
            get { return (bool)GetValue(LineAssignmentInProgressProperty); }
            set { SetValue(LineAssignmentInProgressProperty, value); }
        }

        public static readonly DependencyProperty LineAssignmentInProgressProperty =
        DependencyProperty.Register("LineAssignmentInProgress",
        typeof(bool),
        typeof(TitanNetBaseControl),
        new UIPropertyMetadata(false));
        #endregion

        #region AssignLinesToTitanNetNodeCommand

        public static RoutedUICommand AssignLinesToTitanNetNode = new RoutedUICommand("Assign selected lines to node", "AssignLinesToTitanNetNode", typeof(TitanNetBaseControl));

        /// <summary>
        /// Assigns the selected lines to the node in the command parameter when its software
        /// version matches or developer mode is on. Otherwise it only reports a mismatch event. In
        /// every case with a non-null node, that node becomes selected. An empty line selection
        /// fires nothing.
        /// </summary>
        private void AssignLinesToTitanNetNodeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                TitanNetNodeViewModel node = e.Parameter as TitanNetNodeViewModel;

                if (node != null)
                {
                    if (!String.IsNullOrEmpty(node.DeviceId))
                    {
                        if (node.IsMatchingSoftwareVersion || this.DeveloperMode)
                        {
                            var lines = TitanNetLinesList.SelectedItems.Cast<DmxLineViewModel>().Select(m => m.Line).ToList();

                            if (lines.Count > 0)
                            {
                                LineAssignmentInProgress = true;

                                this.ContextExecutor.BeginFireEvent("TitanNetControl.AssignLinesToProcessingNode",
                                new ActionParameter("lines", lines),
                                new ActionParameter("titanNetNodeId", node.DeviceId),
                                new ActionParameter("finishAction", new System.Action(() =>
                                {
                                    Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        AfterLinesAction();
                                    }));
                                })));
                            }
                        }
                        else
                        {
                            this.ContextExecutor.BeginFireEvent("TitanNetControl.MismatchedSoftwareClaimAttempt",
                                new ActionParameter("nodeName", node.ComputerName),
                                new ActionParameter("nodeVersion", node.SoftwareVersion)
                                );
                        }
                    }

                    SelectedTitanNetNode = node;
                }
            }
            catch (TimeoutException ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
            catch (CommunicationException ex)
            {
                ExceptionManager.LogException(ex, TraceEventType.Warning);
            }
        }

        /// <summary>
        /// Clears the line selection without raising a new selection event, queues a refresh,
        /// updates flags and ends the in-progress state. It must run on the UI thread.
        /// </summary>
        private void AfterLinesAction()
        {
            clearingTitanNetLinesList = true;
            TitanNetLinesList.SelectedItems.Clear();
            clearingTitanNetLinesList = false;
            FillTitanNetNodes();
            RefreshSelectedFlags();
            LineAssignmentInProgress = false;
        }

        #endregion

        #region ReleaseTitanNetNodeCommand

        public static RoutedUICommand ReleaseTitanNetNode = new RoutedUICommand("Releases a node", "ReleaseTitanNetNode", typeof(TitanNetBaseControl));

        /// <summary>
        /// Fires the release event for the currently selected node; a node must be selected.
        /// </summary>
        private void ReleaseTitanNetNodeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.ContextExecutor.FireEvent("TitanNetControl.ReleaseNode", new ActionParameter("TitanNetNodeId", GetSelectedNodeId()));
        }

        #endregion

        #region WipeMediaNodeShowCommand

        public static RoutedUICommand WipeMediaNodeShowCommand = new RoutedUICommand("WipeMediaNodeShow", "WipeMediaNodeShowCommand",
            typeof(TitanNetBaseControl));
        /// <summary>
        /// The command parameter must be the node id string; any other type makes the cast throw.
        /// </summary>
        private void WipeMediaNodeShowExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            string dfeNodeId = (string)e.Parameter;
            this.ContextExecutor.BeginFireEvent("TitanNetControl.WipeMediaNodeShow", new ActionParameter("TitanNetNodeId", dfeNodeId));
        }
        #endregion
        #region SelectVersionCommand

        public static RoutedUICommand SelectVersionCommand = new RoutedUICommand("SelectVersion", "SelectVersionCommand",
            typeof(TitanNetBaseControl));
        private void SelectVersionExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            string dfeNodeId = (string)e.Parameter;
            this.ContextExecutor.BeginFireEvent("TitanNetControl.SelectVersion", new ActionParameter("TitanNetNodeId", dfeNodeId));
        }

        #endregion
        #region ToggleNdiPreviewsCommand
        public static RoutedUICommand ToggleNdiPreviewsCommand = new RoutedUICommand("ToggleNdiPreviews", "ToggleNdiPreviewsCommand",
            typeof(TitanNetBaseControl));

        /// <summary>
        /// Flips the displayed preview setting from the node's current AutoNDIPreviews value and
        /// sends that new value with the node's device id.
        /// </summary>
        private void ToggleNdiPreviewsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            TitanNetNodeViewModel node = e.Parameter as TitanNetNodeViewModel;
            if (node != null)
            {
                node.AutoNDIPreviewsDisplay = !node.AutoNDIPreviews;
                this.ContextExecutor.BeginFireEvent("TitanNetControl.SetAutoNdiPreviews",
                    new ActionParameter("deviceId", node.DeviceId),
                    new ActionParameter("autoNdiPreviews", node.AutoNDIPreviewsDisplay));
            }
        }

        #endregion
        #region DisplayOverview

        public static RoutedUICommand DisplayOverview = new RoutedUICommand("Show Overview", "DisplayOverview", typeof(TitanNetBaseControl));

        public static RoutedUICommand DisplayNodeDmx = new RoutedUICommand("Display TitanNet output assignment", "DisplayNodeDmx", typeof(TitanNetBaseControl));

        /// <summary>
        /// The parameter must be a TitanNetSettingsViewMode value, because the unboxing cast throws
        /// for any other type.
        /// </summary>
        private void DisplayOverviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ViewMode = (TitanNetSettingsViewMode)e.Parameter;
        }

        /// <summary>
        /// Switches to the node view, then selects the parameter node; a non-node parameter clears
        /// the selection.
        /// </summary>
        private void DisplayNodeDmxExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ViewMode = TitanNetSettingsViewMode.Node;
            SelectedTitanNetNode = e.Parameter as TitanNetNodeViewModel;
        }


        #endregion

        /// <summary>
        /// Logs any exception that escapes a queued work item at Critical level.
        /// </summary>
        private static void workQueue_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            ExceptionManager.LogException((System.Exception)e.ExceptionObject, TraceEventType.Critical);
        }
    }
}
