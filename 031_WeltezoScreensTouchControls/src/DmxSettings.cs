namespace Weltezo.Screens.Touch.Controls
{
    using Weltezo.Acw.Titan;
    using Weltezo.General.ExceptionHandling;
    using Weltezo.General.WpfControlLibrary;
    using Weltezo.Menus;
    using Weltezo.Screens.Layout;
    using Weltezo.Screens.Layout.Wpf;
    using Weltezo.Screens.Touch.Controls.Dmx;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ServiceModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Linq;

    /// <summary>
    /// Provides a touch based control for displaying and editing the settings for the built in DMX output.
    /// </summary>
    [MenuProvider("DmxSettingsControl")]
    [LayoutControl("DmxSettingsControl")]
    public class DmxSettings : TitanNetBaseControl
    {
        /// <summary>
        /// Sets up the default style of the control.
        /// </summary>
        static DmxSettings()
        {
            // Points the default style key at this type, so the theme style for DmxSettings is
            // applied instead of the base control's style; that style supplies the PART_ elements
            // looked up in OnApplyTemplate.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DmxSettings), new FrameworkPropertyMetadata(typeof(DmxSettings)));
        }

        /// <summary>
        /// Builds a control to display the DMX settings.
        /// </summary>
        public DmxSettings()
        {
            // AddHandler is called without handledEventsToo, so only mouse downs that no child has
            // marked handled reach CancelOperation. A tap on empty space therefore drops any
            // pending assign or clear mode.
            this.AddHandler(UIElement.MouseDownEvent, new RoutedEventHandler(this.OnMouseDownCancelOperation));
            // SelectionChanged bubbles, so this one handler hears changes from every Selector in
            // the template, both the module list and the property list. The handler tells them
            // apart by the type of the selected item.
            this.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(this.moduleSelect_SelectionChanged));

            // Each binding links a routed command to its handler. The command parameter (a line,
            // module or node view model, or nothing) chooses which branch the handler takes.
            this.CommandBindings.Add(new CommandBinding(RemoveNodes, this.RemoveDmxNodesFromLine));
            this.CommandBindings.Add(new CommandBinding(AddNode, this.AddDmxNodeToLine));
            this.CommandBindings.Add(new CommandBinding(ViewNode, this.ViewNodeCommandHandler));
            this.CommandBindings.Add(new CommandBinding(CloseViewNodeCommand, this.CloseViewNodeCommandHandler));
            this.CommandBindings.Add(new CommandBinding(DmxAction, this.DmxActionCommandHandler));
            this.CommandBindings.Add(new CommandBinding(Cancel, this.CancelCommandHandler));
        }

        /// <summary>
        /// Called when the template has been applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                // The "as" casts leave a field null when a part is missing or has another type.
                // Later uses, such as focusing a line, check connectedNodesDisplay for null, so
                // the control keeps working with a template that lacks these parts.
                this.moduleSelect = this.Template.FindName("PART_ModuleSelect", this) as Selector;
                this.propertyView = this.Template.FindName("PART_PropertiesListView", this) as Selector;
                this.connectedNodesDisplay = this.Template.FindName("PART_DmxLinesTree", this) as ItemsControl;
                // base.OnApplyTemplate is inside the try, so a failure there is also logged
                // instead of escaping template application.
                base.OnApplyTemplate();
            }
            catch (System.Exception ex)
            {
                ExceptionManager.LogException(ex);
            }
        }

        #region Data Handling

        /// <summary>
        /// Registers the interfaces on this control.
        /// </summary>
        protected override void RegisterInterface()
        {
            // Registers this control as a provider and declares the event names it may fire
            // through ContextExecutor, and only then runs the base registration.
            Provider.RegisterProvider(this);
            Provider.TryRegisterEvent("DmxSettings.OnPropertySelected");
            Provider.TryRegisterEvent("MenuItemModels.BeginEditMenuProperty");
            Provider.TryRegisterEvent("MenuItemModels.BeginEditTextMenuProperty");
            Provider.TryRegisterEvent("MenuItemModels.FinishEditMenuProperty");
            Provider.TryRegisterEvent("DmxSettings.OnEdit.Protocol");
            Provider.TryRegisterEvent("DmxSettings.BeginEditProperty");
            Provider.TryRegisterEvent("DmxSettings.EndEditProperty");
            base.RegisterInterface();
        }

        /// <summary>
        /// Releases the resources held by this control.
        /// </summary>
        public override void Dispose()
        {
            // Drops the reference to the lines display before the base release;
            // ViewNodeCommandHandler and DmxActionCommandHandler check this field for null before
            // focusing anything.
            this.connectedNodesDisplay = null;
            base.Dispose();
        }

        /// <summary>
        /// Used to handle validation from a menu.
        /// </summary>
        /// <param name="e">the details of the value to validate.</param>
        protected override void OnPropertyChanged(ActionParameterChangedEventArgs e)
        {
            // Base handling runs first. The switch then copies the few menu-driven values this
            // control keeps in plain fields, and property ids it does not list are ignored.
            base.OnPropertyChanged(e);

            if (e != null)
            {
                switch (e.PropertyId)
                {
                    case "CancelOperationDisplayString":
                        // The casts expect the menu to send a string for the two display texts and
                        // an int for the quantity and the universe; any other type throws at the
                        // cast.
                        this.CancelOperationDisplayString = (string)e.NewValue;
                        break;

                    case "RemoveModuleNodesDisplayString":
                        this.RemoveModuleNodesDisplayString = (string)e.NewValue;
                        break;

                    case "AssignNodeQuantity":
                        this.AssignNodeQuantity = (int)e.NewValue;
                        break;

                    // ConnectNode reads AssignNodeUniverse, and a negative value there means the
                    // node keeps its own universe instead of having one forced on it.
                    case "AssignNodeUniverse":
                        this.AssignNodeUniverse = (int)e.NewValue;
                        break;

                    default:
                        break;
                }
            }
        }
        #endregion

        #region Dependency Properties

        #region DmxModuleSettingsMenuViewModel DependencyProperty Members
        /// <summary>
        /// Dependency property that stores <see cref="DmxModuleSettingsMenuViewModel" />
        /// </summary>
        public static readonly DependencyProperty DmxModuleSettingsMenuViewModelProperty =
            DependencyProperty.Register("DmxModuleSettingsMenuViewModel", typeof(WindowTouchMenuViewModel), typeof(DmxSettings), new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the menu component of the DMX modules settings.
        /// </summary>
        public WindowTouchMenuViewModel DmxModuleSettingsMenuViewModel
        {
            get
            {
                return (WindowTouchMenuViewModel)this.GetValue(DmxModuleSettingsMenuViewModelProperty);
            }

            set
            {
                this.SetValue(DmxModuleSettingsMenuViewModelProperty, value);
            }
        }
        #endregion DmxSettingsMenuViewModel DependencyProperty Members

        #endregion Dependency Properties

        /// <summary>
        /// Gets or sets the Menu Manager for this control.
        /// </summary>
        public override MenuManager MenuManager
        {
            get
            {
                return base.MenuManager;
            }

            set
            {
                // Assigning the same manager again does nothing, so the menu stack is built once
                // for each distinct manager.
                if (base.MenuManager != value)
                {
                    if (base.MenuManager != null)
                    {
                        // The old view model is disposed and cleared before the new manager is
                        // stored. This expects that a view model was created when the previous
                        // manager was set.
                        this.DmxModuleSettingsMenuViewModel.Dispose();
                        this.DmxModuleSettingsMenuViewModel = null;
                    }

                    base.MenuManager = value;
                    if (base.MenuManager != null)
                    {
                        // ConcentratedMode is switched off before CreateStack builds the stack
                        // under "Windows.DmxModuleSettings". OpenMenuForEditProperty and the
                        // selection handler push and unwind menus on this stack, so they need a
                        // MenuManager to have been set first.
                        this.DmxModuleSettingsMenuViewModel = new WindowTouchMenuViewModel
                        {
                            ConcentratedMode = false,
                        };
                        this.DmxModuleSettingsMenuViewModel.CreateStack(base.MenuManager, menuStackId);
                    }
                }
            }
        }

        #region Menu EventActions

        /// <summary>
        /// Collapses all of the lines of DMX nodes so that the nodes can not be seen.
        /// </summary>
        [MenuAction("CollapseAllLines", typeof(VoidHandler))]
        public void CollapseAllLines()
        {
            // The change is queued on the dispatcher rather than made inline, so a menu action
            // raised on another thread can still change the line view models. The lines collapse
            // after this method has returned.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var line in this.DmxLines)
                {
                    line.IsExpanded = false;
                }
            }));
        }

        /// <summary>
        /// Expands all of the lines of DMX nodes so that the nodes are visible.
        /// </summary>
        [MenuAction("ExpandAllLines", typeof(VoidHandler))]
        public void ExpandAllLines()
        {
            // Works like CollapseAllLines: the change is queued on the dispatcher, and IsExpanded
            // is set to true on every line.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var line in this.DmxLines)
                {
                    line.IsExpanded = true;
                }
            }));
        }
        #endregion

        private void moduleSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // OriginalSource is the Selector whose selection changed, which can be the property
            // list rather than the module list.
            Selector selector = e.OriginalSource as Selector;
            if (selector != null && selector.SelectedItem is DmxModuleViewModel)
            {
                // The module is read back from moduleSelect itself, not from the sender. A null
                // module clears the context module in the controller, and the edit menu for the
                // new context is then pushed or reloaded.
                DmxModuleViewModel model = this.moduleSelect.SelectedItem as DmxModuleViewModel;
                DmxController.SetContextModule(model == null ? null : model.Info);
                OpenMenuForEditProperty();
            }
            else
            {
                // Any other selection change, including one in the property list, unwinds the menu
                // stack to its root or latched menu.
                this.DmxModuleSettingsMenuViewModel.Stack.ReturnToRootOrLatched();
            }

            // Only a single newly added property raises OnPropertySelected, with its Label passed
            // as "propertyId". Multi-item changes and pure removals fire nothing.
            if (e.AddedItems.Count == 1 && e.AddedItems[0] is DmxPropertyViewModel)
            {
                DmxPropertyViewModel vm = e.AddedItems[0] as DmxPropertyViewModel;
                this.ContextExecutor.FireEvent("DmxSettings.OnPropertySelected", new ActionParameter("propertyId", vm.Label));
            }
        }

        #region private Members

        private const string menuStackId = "Windows.DmxModuleSettings";
        /// <summary>
        /// -1 means no universe has been chosen; ConnectNode then falls back to the node's own
        /// Universe property.
        /// </summary>
        private int assignNodeUniverse = -1;
        /// <summary>
        /// The number of nodes CreateNode makes in one request when a multi-line node is placed on
        /// a line.
        /// </summary>
        private int assignNodeQuantity = 1;
        /// <summary>
        /// The line targeted by connect-nodes mode. DmxActionCommandHandler connects tapped nodes
        /// to it while its ConnectNodes mode is not None.
        /// </summary>
        private DmxLineViewModel lineConnectNodesTo = null;
        /// <summary>
        /// The node chosen by the add command for manual assignment. Its AssignMode decides whether
        /// a tap on a line connects it.
        /// </summary>
        private DmxNodeViewModel nodeToAssign = null;
        /// <summary>
        /// The module armed by the first add command on it; a second add command on the same module
        /// auto-connects all of its nodes.
        /// </summary>
        private DmxModuleViewModel moduleToAutoAssign = null;
        private Selector propertyView = null;
        private ItemsControl connectedNodesDisplay = null;
        private Selector moduleSelect = null;
        private string cancelOperationDisplayString = null;
        private string removeModuleNodesDisplayString = null;

        /// <summary>
        /// Gets or sets the number of the DMX universe to which a new node will be connected.
        /// </summary>
        public int AssignNodeUniverse
        {
            get { return this.assignNodeUniverse; }
            set { this.assignNodeUniverse = value; }
        }

        /// <summary>
        /// Gets or sets the number of nodes to add when a new one is requested.
        /// </summary>
        /// <remarks>This is not used when connecting an existing node, only when adding a new one.</remarks>
        public int AssignNodeQuantity
        {
            get { return this.assignNodeQuantity; }
            set { this.assignNodeQuantity = value; }
        }

        /// <summary>
        /// Gets or sets the dislpay text for the button that cancels an operation involving node assignment to DMX lines.
        /// </summary>
        public string CancelOperationDisplayString
        {
            get { return this.cancelOperationDisplayString; }
            set { this.cancelOperationDisplayString = value; }
        }

        /// <summary>
        /// Gets or sets the dislpay text for the button that removes all nodes from a Dmx module.
        /// </summary>
        public string RemoveModuleNodesDisplayString
        {
            get { return this.removeModuleNodesDisplayString; }
            set { this.removeModuleNodesDisplayString = value; }
        }

        #region IsPropertyViewOpen Property Members

        /// <summary>
        /// Dependency property that stores the IsPropertryViewOpen property.
        /// </summary>
        public static readonly DependencyProperty IsPropertyViewOpenProperty =
            DependencyProperty.Register("IsPropertyViewOpen", typeof(bool), typeof(DmxSettings), new UIPropertyMetadata(false, OnIsPropertyViewOpenChanged));

        /// <summary>
        /// Gets or sets a value indicating whether the view where the properties are displayed is open.
        /// </summary>
        public bool IsPropertyViewOpen
        {
            get { return (bool)this.GetValue(IsPropertyViewOpenProperty); }
            set { this.SetValue(IsPropertyViewOpenProperty, value); }
        }

        private static void OnIsPropertyViewOpenChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            DmxSettings dmxSettings = depObj as DmxSettings;
            if (dmxSettings != null)
            {
                // Only a change to false fires CloseEditMenu, because opening the view leaves the
                // menus to OpenMenuForEditProperty. WPF calls this only on a real value change, so
                // setting false when the value is already false fires nothing.
                if (e.NewValue is bool && !(bool)e.NewValue)
                {
                    dmxSettings.ContextExecutor.FireEvent("DmxSettings.CloseEditMenu");
                }
            }
        }

        #endregion IsPropertyViewOpen Property Members

        #endregion private Members

        #region TitanNetBaseControl Implementation

        /// <summary>
        /// Called when this control has been provided with an event notification that the context module has changed.
        /// </summary>
        /// <remarks>
        /// The event arguments for this event are provided by a <see cref="BaseControlNotifications.ContextModuleInfoChanged">BaseControlNotifications.ContextModuleInfoChanged event</see> 
        /// being sent to the Shell Context Manager.
        /// This event indicates that the context module has changed, i.e. to a different resource instance of the same resource type.
        /// </remarks>
        /// <param name="sender">The source object of this notification.</param>
        /// <param name="e">The event arguments for this notification.</param>
        protected override void contextModule_InfoChanged(object sender, EventArgs e)
        {
            // move on with the default behaviour
            base.contextModule_InfoChanged(sender, e);

            // update the context module in the Dmx controller
            DmxController.SetContextModule(this.ContextModule == null ? null : this.ContextModule.Info);
            // Reopens or exits the edit menu to match the new context module. When node properties
            // are shown, the node menu still takes precedence.
            OpenMenuForEditProperty();
        }
        #endregion

        #region Auxillary Methods

        /// <summary>
        /// Opens the menu that allows editing DMX node or module properties.
        /// </summary>
        private void OpenMenuForEditProperty()
        {
            // Node menus are used only when a node is the context and node properties are the ones
            // displayed; otherwise the context module decides, and with neither the stack exits to
            // its root or latched menu. For example, an ArtNet ContextNode with
            // IsNodePropertiesOnDisplay true pushes "Weltezo.DmxSettings.EditNode.ArtNet.Window",
            // while the same flag false with an ArtNet context module pushes the EditModule ArtNet
            // window.
            if (this.ContextNode != null && this.IsNodePropertiesOnDisplay)
            {
                switch (this.ContextNode.Type)
                {
                    case DmxNodeTypes.ArtNet:
                        {
                            // The menu id and the event name depend on the type. Each event
                            // carries a finishAction that closes the property view when editing
                            // ends, and CloseViewNode moves itself onto the UI thread if the
                            // action runs elsewhere.
                            this.DmxModuleSettingsMenuViewModel.Stack.PushOrReloadMenu("Weltezo.DmxSettings.EditNode.ArtNet.Window");
                            //Select the name text in the edit box and move focus to the edit box. 
                            this.ContextExecutor.FireEvent("DmxSettings.OnEdit.ArtNet.NodeProperty",
                                new ActionParameter("finishAction", (System.Action)(() =>
                                {
                                    this.CloseViewNode();
                                })));
                        }
                        break;

                    case DmxNodeTypes.SacnOutput:
                        {
                            this.DmxModuleSettingsMenuViewModel.Stack.PushOrReloadMenu("Weltezo.DmxSettings.EditNode.StreamingACN.Window");
                            //Select the name text in the edit box and move focus to the edit box. 
                            this.ContextExecutor.FireEvent("DmxSettings.OnEdit.StreamingACN.NodeProperty",
                                new ActionParameter("finishAction", (System.Action)(() =>
                                {
                                    this.CloseViewNode();
                                })));
                        }
                        break;

                    case DmxNodeTypes.ExpertDmx:
                        {
                            this.DmxModuleSettingsMenuViewModel.Stack.PushOrReloadMenu("Weltezo.DmxSettings.EditNode.ExpertDmx.Window");
                            //Select the name text in the edit box and move focus to the edit box. 
                            this.ContextExecutor.FireEvent("DmxSettings.OnEdit.ExpertDMX.NodeProperty",
                                new ActionParameter("finishAction", (System.Action)(() =>
                                {
                                    this.CloseViewNode();
                                })));
                        }
                        break;

                    default:
                        {
                            // Node types without a node edit menu here, LiveDmx among them, exit
                            // the stack instead of pushing a menu.
                            this.DmxModuleSettingsMenuViewModel.Stack.ExitRootOrLatched();
                        }
                        break;
                }
            }
            else if (this.ContextModule != null)
            {
                // The module switch also covers LiveDmx, which has a module edit menu but no node
                // edit menu above.
                switch (this.ContextModule.Type)
                {
                    case DmxNodeTypes.ArtNet:
                        {
                            this.DmxModuleSettingsMenuViewModel.Stack.PushOrReloadMenu("Weltezo.DmxSettings.EditModule.ArtNet.Window");
                            //Select the name text in the edit box and move focus to the edit box. 
                            this.ContextExecutor.FireEvent("DmxSettings.OnEdit.ArtNet.ModuleProperty",
                                new ActionParameter("finishAction", (System.Action)(() =>
                                {
                                    this.CloseViewNode();
                                })));
                        }
                        break;

                    case DmxNodeTypes.SacnOutput:
                        {
                            this.DmxModuleSettingsMenuViewModel.Stack.PushOrReloadMenu("Weltezo.DmxSettings.EditModule.StreamingAcn.Window");
                            //Select the name text in the edit box and move focus to the edit box. 
                            this.ContextExecutor.FireEvent("DmxSettings.OnEdit.StreamingACN.ModuleProperty",
                                new ActionParameter("finishAction", (System.Action)(() =>
                                {
                                    this.CloseViewNode();
                                })));
                        }
                        break;

                    case DmxNodeTypes.ExpertDmx:
                        {
                            this.DmxModuleSettingsMenuViewModel.Stack.PushOrReloadMenu("Weltezo.DmxSettings.EditModule.ExpertDmx.Window");
                            //Select the name text in the edit box and move focus to the edit box. 
                            this.ContextExecutor.FireEvent("DmxSettings.OnEdit.ExpertDmx.ModuleProperty",
                                new ActionParameter("finishAction", (System.Action)(() =>
                                {
                                    this.CloseViewNode();
                                })));
                        }
                        break;

                    case DmxNodeTypes.LiveDmx:
                        {
                            this.DmxModuleSettingsMenuViewModel.Stack.PushOrReloadMenu("Weltezo.DmxSettings.EditModule.LiveDmx.Window");
                            //Select the name text in the edit box and move focus to the edit box. 
                            this.ContextExecutor.FireEvent("DmxSettings.OnEdit.LiveDmx.ModuleProperty",
                                new ActionParameter("finishAction", (System.Action)(() =>
                                {
                                    this.CloseViewNode();
                                })));
                        }
                        break;

                    default:
                        {
                            // Module types without an edit menu exit the stack to its root or
                            // latched menu.
                            this.DmxModuleSettingsMenuViewModel.Stack.ExitRootOrLatched();
                        }
                        break;
                }
            }
            else
            {
                // With neither a displayed node nor a context module there is nothing to edit, so
                // the stack exits.
                this.DmxModuleSettingsMenuViewModel.Stack.ExitRootOrLatched();
            }
        }

        /// <summary>
        /// Any pending add, auto-connect or line-connect mode is cancelled first, so a removal
        /// never mixes with an unfinished assignment.
        /// </summary>
        private void RemoveDmxNodesFromLine(Object sender, ExecutedRoutedEventArgs e)
        {
            if (this.nodeToAssign != null)
            {
                this.nodeToAssign.AssignMode = ActionMode.None;
            }
            if (this.moduleToAutoAssign != null)
            {
                this.moduleToAutoAssign.AssignMode = ActionMode.None;
            }
            if (this.lineConnectNodesTo != null)
            {
                this.lineConnectNodesTo.ConnectNodes = ActionMode.None;
            }

            // A line parameter disconnects every node on that line. If a node's properties are
            // open, the view is closed and ContextNode cleared before that node is disconnected.
            if (e.Parameter is DmxLineViewModel)
            {
                DmxLineViewModel model = (DmxLineViewModel)e.Parameter;

                // The try wraps the whole loop, so the first fault stops the remaining disconnects
                // on this line. The refresh at the end of the method shows what actually remains.
                try
                {
                    foreach (var node in model.Nodes)
                    {
                        if (node != null)
                        {
                            if (node.NodePropertiesOnView == true)
                            {
                                this.IsPropertyViewOpen = false;
                                this.ContextNode = null;
                            }
                            DmxController.Dmx.DisconnectNode(node.Info.DfeNodeId, node.Info.ModuleId, node.Info.Id);
                        }
                    }
                }
                catch (FaultException<TitanException> ex)
                {
                    ExceptionManager.LogException((System.Exception)ex);
                }
            }
            else if (e.Parameter is DmxNodeViewModel)
            {
                // A node parameter disconnects only that node, and a node without Info is skipped.
                var node = e.Parameter as DmxNodeViewModel;
                if (node != null && node.Info != null)
                {
                    if (node.NodePropertiesOnView == true)
                    {
                        this.IsPropertyViewOpen = false;
                        this.ContextNode = null;
                    }

                    try
                    {
                        DmxController.Dmx.DisconnectNode(node.Info.DfeNodeId, node.Info.ModuleId, node.Info.Id);
                    }
                    catch (FaultException<TitanException> ex)
                    {
                        ExceptionManager.LogException((System.Exception)ex);
                    }
                }
            }
            else
            {
                // With no parameter, each command raises ClearDmxLinesActionMode by one enum value
                // until it reaches Auto. At Auto, every node the controller lists for the selected
                // device is disconnected and the mode returns to None. A command while the mode is
                // already at or past Auto resets it to None and removes nothing.
                if (this.ClearDmxLinesActionMode < ActionMode.Auto)
                {
                    // remove all nodes
                    this.ClearDmxLinesActionMode++;
                }
                else
                {
                    this.ClearDmxLinesActionMode = ActionMode.None;
                }

                if (this.ClearDmxLinesActionMode == ActionMode.Auto)
                {
                    try
                    {
                        if (this.SelectedTitanNetNode != null)
                        {
                            // Node ids come straight from the controller for the selected device
                            // rather than from the line view models. With no selected device
                            // nothing is disconnected, but the mode still resets.
                            foreach (var node in DmxController.Dmx.GetDmxNodes(this.SelectedTitanNetNode.DeviceId, AcwDmxNodeFilter.DmxNode))
                            {
                                DmxController.Dmx.DisconnectNode(node.DfeNodeId, node.ModuleId, node.Id);
                            }
                        }
                    }
                    catch (FaultException<TitanException> ex)
                    {
                        ExceptionManager.LogException((System.Exception)ex);
                    }
                    // After a bulk clear the node on view no longer exists, so the property view
                    // is closed whichever node it showed.
                    if (this.ContextNode != null)
                    {
                        this.IsPropertyViewOpen = false;
                        this.ContextNode = null;
                    }

                    this.ClearDmxLinesActionMode = ActionMode.None;
                }
            }

            // The prompt follows only the clear mode: ClearManuel while the mode is at Manuel, and
            // no prompt otherwise.
            if (this.ClearDmxLinesActionMode == ActionMode.Manuel)
            {
                this.DmxPromptDisplay = DmxPromptDisplay.ClearManuel;
            }
            else
            {
                this.DmxPromptDisplay = DmxPromptDisplay.None;
            }

            // The edit menu is closed and the connected and available node lists are rebuilt on
            // every path, even when nothing was removed.
            this.ContextExecutor.FireEvent("DmxSettings.CloseEditMenu");
            // update available nodes
            this.FillConnectedAndAvailableDmxNodes();
        }

        /// <summary>
        /// Writes dmxUniverse into the node's Universe property and, if the name follows the
        /// "label: Universe n" pattern, rewrites the name to match. It does nothing without a
        /// selected device.
        /// </summary>
        private void SetNodesDmxUniverse(DmxNodeViewModel node, int dmxUniverse)
        {
            if (node != null && this.SelectedTitanNetNode != null)
            {
                TitanProperty<DmxNodeProperties> nodeNameProperty = null;
                TitanProperty<DmxNodeProperties> nodeUniverseProperty = null;
                // The loop stops at Universe, so the Name property is found only if it comes
                // earlier in the property list; otherwise the name is left unchanged.
                foreach (var prop in node.Info.Properties)
                {
                    if (prop.Name == "Universe")
                    {
                        nodeUniverseProperty = prop;
                        prop.Value = dmxUniverse.ToString();
                        // This write is not inside a try, so a fault here reaches the caller. Only
                        // the name write below catches CommunicationException.
                        DmxController.Dmx.SetNodeProperty(node.Info.DfeNodeId, node.Info.ModuleId, node.Info.Id, prop);
                        break;
                    }
                    else if (prop.Name == "Name")
                    {
                        nodeNameProperty = prop;
                    }
                }

                if (nodeNameProperty != null && nodeUniverseProperty != null)
                {
                    // set the nodes name with the new universe
                    string nodeName = (string)nodeNameProperty.Value;
                    // Example: the name "Out A: Universe 2" with dmxUniverse 5 is cut at the first
                    // colon to "Out A" and written back as "Out A: Universe 5". A name that
                    // contains "Universe" but no colon is left alone.
                    if (nodeName.Contains("Universe"))
                    {
                        var separatorIndex = nodeName.IndexOf(':');
                        if (separatorIndex > -1)
                        {
                            nodeName = nodeName.Substring(0, separatorIndex);
                            nodeNameProperty.Value = string.Format("{0}: Universe {1}", nodeName, (string)nodeUniverseProperty.Value);
                            try
                            {
                                DmxController.Dmx.SetNodeProperty(node.Info.DfeNodeId, node.Info.ModuleId, node.Info.Id, nodeNameProperty);
                            }
                            catch (System.ServiceModel.CommunicationException ex)
                            {
                                ExceptionManager.LogException((System.Exception)ex);
                            }
                        }
                    }
                }

                // RefreshProperties runs even when no property was changed.
                node.RefreshProperties();
            }
        }

        /// <summary>
        /// Returns the first property named "Universe" as an int, or -1 if there is none; int.Parse
        /// throws on a value that is not an integer string. A result of -1 makes AutoConnectNode
        /// skip its same-universe pass.
        /// </summary>
        private int GetNodesDmxUniverse(DmxNodeViewModel node)
        {
            foreach (var prop in node.Info.Properties)
            {
                if (prop.Name == "Universe")
                {
                    return int.Parse((string)prop.Value);
                }
            }

            return -1;
        }

        /// <summary>
        /// Adding always ends line-connect and clear modes, so the add flow starts from a clean
        /// state.
        /// </summary>
        private void AddDmxNodeToLine(Object sender, ExecutedRoutedEventArgs e)
        {
            if (this.lineConnectNodesTo != null)
            {
                this.lineConnectNodesTo.ConnectNodes = ActionMode.None;
            }
            this.ClearDmxLinesActionMode = ActionMode.None;

            if (e.Parameter is DmxNodeViewModel)
            {
                if (this.moduleToAutoAssign != null)
                {
                    this.moduleToAutoAssign.AssignMode = ActionMode.None;
                }
                DmxNodeViewModel newNodeToAssign = e.Parameter as DmxNodeViewModel;
                if (newNodeToAssign != null)
                {
                    this.nodeToAssign = newNodeToAssign;

                    // The add command toggles manual assignment: a node at Manuel or above returns
                    // to None, and a node below Manuel becomes Manuel. Every other node in every
                    // module is then reset, so at most one node stays armed.
                    if (this.nodeToAssign.AssignMode >= ActionMode.Manuel)
                    {
                        this.nodeToAssign.AssignMode = ActionMode.None;
                    }
                    else
                    {
                        this.nodeToAssign.AssignMode = ActionMode.Manuel;
                    }
                    foreach (var module in this.Modules)
                    {
                        foreach (var node in module.Nodes)
                        {
                            if (node != newNodeToAssign)
                            {
                                node.AssignMode = ActionMode.None;
                            }
                        }
                    }

                    if (newNodeToAssign.AssignMode == ActionMode.Auto)
                    {
                        this.AutoConnectNode(newNodeToAssign);
                        newNodeToAssign.AssignMode = ActionMode.None;
                    }

                    // An armed node shows the AddNodeManuel prompt and fires the range-edit event
                    // if it can sit on several lines, or the plain protocol edit event otherwise.
                    // The next DmxAction on a line then connects it.
                    if (newNodeToAssign.AssignMode == ActionMode.Manuel)
                    {
                        this.DmxPromptDisplay = DmxPromptDisplay.AddNodeManuel;

                        if (this.nodeToAssign.CanBeAddedToMultipleDmxLines)
                        {
                            this.ContextExecutor.FireEvent("DmxSettings.OnRangeEdit.Protocol");
                        }
                        else
                        {
                            this.ContextExecutor.FireEvent("DmxSettings.OnEdit.Protocol");
                        }
                    }
                    else
                    {
                        // Disarming clears the prompt and closes the edit menu.
                        this.DmxPromptDisplay = DmxPromptDisplay.None;
                        this.ContextExecutor.FireEvent("DmxSettings.CloseEditMenu");
                    }
                }
            }
            else if (e.Parameter is DmxModuleViewModel)
            {
                // A module parameter drives a two-tap auto-connect: the first command arms the
                // module (Auto, with the AutoConnectModule prompt), and the second auto-connects
                // every node it holds and then disarms it. Any armed node and every other module
                // are reset.
                if (this.nodeToAssign != null)
                {
                    this.nodeToAssign.AssignMode = ActionMode.None;
                }

                var module = (DmxModuleViewModel)e.Parameter;
                foreach (var nodeModule in this.Modules)
                {
                    if (nodeModule != module)
                    {
                        nodeModule.AssignMode = ActionMode.None;
                    }
                }

                this.moduleToAutoAssign = module;

                if (module.AssignMode == ActionMode.Auto)
                {
                    // Each node is tried in turn. AutoConnectNode catches its own faults, so one
                    // failure does not stop the remaining nodes.
                    foreach (var node in module.Nodes)
                    {
                        this.AutoConnectNode(node);
                    }
                    module.AssignMode = ActionMode.None;
                    this.DmxPromptDisplay = DmxPromptDisplay.None;
                }
                else
                {
                    module.AssignMode = ActionMode.Auto;
                    this.DmxPromptDisplay = DmxPromptDisplay.AutoConnectModule;

                    if (this.nodeToAssign != null)
                    {
                        this.nodeToAssign.AssignMode = ActionMode.None;
                    }
                }

                foreach (var nodeModule in this.Modules)
                {
                    if (nodeModule != module)
                    {
                        nodeModule.AssignMode = ActionMode.None;
                    }
                }
            }
        }

        private void AutoConnectNode(DmxNodeViewModel node)
        {
            try
            {
                if (node.IsAvailable)
                {
                    //First setup a path that has the same universe
                    int nodeUniverse = this.GetNodesDmxUniverse(node);
                    if (nodeUniverse > -1)
                    {
                        //first find the universe of the new node
                        foreach (DmxLineViewModel line in this.DmxLines)
                        {
                            if (line.Line == nodeUniverse)
                            {
                                this.ConnectNode(node, line);
                                break;
                            }
                        }
                        // Availability is refreshed after the connect so the second pass can see
                        // whether the node is still free. UpdateNodeAvailability changes the same
                        // node view model objects, which is why node.IsAvailable changes here.
                        this.UpdateNodeAvailability();
                    }

                    // do the remaining available lines
                    if (node.IsAvailable)
                    {
                        foreach (DmxLineViewModel line in this.DmxLines)
                        {
                            if (!node.IsAvailable)
                            {
                                break;
                            }

                            // Lines matching the universe are skipped because the first pass
                            // already handled them; with a universe of -1 every line is a
                            // candidate.
                            if (nodeUniverse != line.Line)
                            {
                                this.ConnectNode(node, line);
                                this.UpdateNodeAvailability();
                            }
                        }
                    }
                }
            }
            catch (FaultException<TitanException> ex)
            {
                ExceptionManager.LogException((System.Exception)ex);
            }

            // The available list is refilled whether or not a fault occurred.
            this.FillAvailableNodes();
        }

        private void ViewNodeCommandHandler(Object sender, ExecutedRoutedEventArgs e)
        {
            // Viewing cancels any pending assign or clear mode first.
            this.CancelOperation();
            if (e.Parameter is DmxModuleViewModel)
            {
                if (this.ContextNode != null)
                {
                    this.ContextNode.NodePropertiesOnView = false;
                }
                this.IsNodePropertiesOnDisplay = false;

                // Viewing the module already in context toggles the view and the module's flag. A
                // different module becomes the context in both this control and DmxController, and
                // its view opens. In both cases the node display is switched off so that module
                // properties are the ones shown.
                if (this.ContextModule == (DmxModuleViewModel)e.Parameter)
                {
                    this.IsPropertyViewOpen = !this.IsPropertyViewOpen;
                    this.ContextModule.ModulePropertiesOnView = !this.ContextModule.ModulePropertiesOnView;
                }
                else
                {
                    if (this.ContextModule != null)
                    {
                        this.ContextModule.ModulePropertiesOnView = false;
                    }

                    this.ContextModule = (DmxModuleViewModel)e.Parameter;
                    DmxController.SetContextModule(this.ContextModule.Info);
                    this.ContextModule.ModulePropertiesOnView = true;
                    this.IsPropertyViewOpen = true;
                }

                if (this.ContextModule.ModulePropertiesOnView)
                {
                    this.DmxPromptDisplay = DmxPromptDisplay.ViewModuleProperties;
                }
                else
                {
                    this.DmxPromptDisplay = DmxPromptDisplay.None;
                    // Closing the module view also unwinds the menu stack, while the node branch
                    // below leaves the stack as it is.
                    this.DmxModuleSettingsMenuViewModel.Stack.ReturnToRootOrLatched();
                }
            }
            else if (e.Parameter is DmxNodeViewModel)
            {
                if (this.ContextModule != null)
                {
                    this.ContextModule.ModulePropertiesOnView = false;
                }
                this.IsNodePropertiesOnDisplay = true;

                // Nodes follow the same toggle rules, with the new context passed to
                // DmxController.SetContextNode.
                if (this.ContextNode == (DmxNodeViewModel)e.Parameter)
                {
                    this.IsPropertyViewOpen = !this.IsPropertyViewOpen;
                    this.ContextNode.NodePropertiesOnView = !this.ContextNode.NodePropertiesOnView;
                }
                else
                {
                    if (this.ContextNode != null)
                    {
                        this.ContextNode.NodePropertiesOnView = false;
                    }

                    this.ContextNode = (DmxNodeViewModel)e.Parameter;
                    DmxController.SetContextNode(this.ContextNode.Info);
                    this.ContextNode.NodePropertiesOnView = true;
                    this.IsPropertyViewOpen = true;
                }

                if (this.ContextNode.NodePropertiesOnView)
                {
                    this.DmxPromptDisplay = DmxPromptDisplay.ViewNodeProperties;
                }
                else
                {
                    this.DmxPromptDisplay = DmxPromptDisplay.None;
                }
            }

            if (this.IsPropertyViewOpen)
            {
                // An open view gets the matching edit menu. For a node, the container of the line
                // it is connected to also gets focus; ContainerFromItem returns null when that
                // line has no generated container, and then nothing is focused.
                OpenMenuForEditProperty();

                if (this.ContextNode != null && this.ContextNode.NodePropertiesOnView == true)
                {
                    if (this.connectedNodesDisplay != null)
                    {
                        UIElement item = this.connectedNodesDisplay.ItemContainerGenerator.ContainerFromItem(this.ContextNode.ConnectedTo) as UIElement;
                        if (item != null)
                        {
                            item.Focus();
                        }
                    }
                }
            }
        }

        private void CloseViewNodeCommandHandler(Object sender, ExecutedRoutedEventArgs e)
        {
            this.CloseViewNode();
        }

        private void CloseViewNode()
        {
            // finishAction callbacks from menu edits may arrive off the UI thread, so the call
            // re-posts itself to the dispatcher and returns. The dependency property writes below
            // need the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new VoidHandler(this.CloseViewNode));
                return;
            }

            // Setting IsPropertyViewOpen to false fires CloseEditMenu through
            // OnIsPropertyViewOpenChanged. Both view flags are cleared, but ContextNode and
            // ContextModule are kept.
            this.IsPropertyViewOpen = false;
            if (this.ContextNode != null)
            {
                this.ContextNode.NodePropertiesOnView = false;
            }
            if (this.ContextModule != null)
            {
                this.ContextModule.ModulePropertiesOnView = false;
            }
        }

        private void CancelCommandHandler(Object sender, ExecutedRoutedEventArgs e)
        {
            this.CancelOperation();
        }

        /// <summary>
        /// Keeps the property view open only while the context node is still in its connected
        /// line's Nodes. Otherwise, including when ContextNode is null or not connected to a line,
        /// it closes the view and clears ContextNode. Callers run it after disconnecting nodes.
        /// </summary>
        private void ClosePropertyViewIfNodeOnViewDeleted()
        {
            if (this.IsPropertyViewOpen)
            {
                if (this.ContextNode != null && this.ContextNode.ConnectedTo != null)
                {
                    foreach (var node in ContextNode.ConnectedTo.Nodes)
                    {
                        if (node == this.ContextNode)
                        {
                            return;
                        }
                    }
                }

                this.IsPropertyViewOpen = false;
                this.ContextNode = null;
            }
        }

        private void DmxActionCommandHandler(Object sender, ExecutedRoutedEventArgs e)
        {
            // The command binding sits on this control, so sender is normally this instance. A
            // null parameter does nothing.
            var dmxSettings = sender as DmxSettings;
            if (dmxSettings != null && e.Parameter != null)
            {
                if (e.Parameter is DmxLineViewModel)
                {
                    DmxLineViewModel line = (DmxLineViewModel)e.Parameter;
                    // In clear mode, a tap on a line disconnects all of its nodes and empties its
                    // Nodes collection at once, then moves to ManuelInProcess so further taps keep
                    // clearing until the mode is cancelled. A fault stops the loop before Clear
                    // runs, and the refresh then shows what is left.
                    if (dmxSettings.ClearDmxLinesActionMode == ActionMode.Manuel
                        || dmxSettings.ClearDmxLinesActionMode == ActionMode.ManuelInProcess)
                    {
                        // disconnect (or remove from the line if opened) all connected nodes
                        try
                        {
                            foreach (var node in line.Nodes)
                            {
                                DmxController.Dmx.DisconnectNode(node.Info.DfeNodeId, node.Info.ModuleId, node.Info.Id);
                            }
                            line.Nodes.Clear();
                        }
                        catch (FaultException<TitanException> ex)
                        {
                            ExceptionManager.LogException((System.Exception)ex);
                        }
                        dmxSettings.ClearDmxLinesActionMode = ActionMode.ManuelInProcess;
                        this.DmxPromptDisplay = DmxPromptDisplay.ClearManuelInProcess;
                        // close the view if the node in view is deleted
                        this.ClosePropertyViewIfNodeOnViewDeleted();
                        this.FillConnectedAndAvailableDmxNodes();
                    }
                    else if (dmxSettings.nodeToAssign != null && dmxSettings.nodeToAssign.AssignMode != ActionMode.None
                        && (dmxSettings.nodeToAssign.AssignMode == ActionMode.Manuel || dmxSettings.nodeToAssign.AssignMode == ActionMode.ManuelInProcess))
                    {
                        // With a node armed for manual assignment, the tap connects it to this
                        // line. Nodes that can span several lines stay in ManuelInProcess so more
                        // lines can be tapped, while other nodes are disarmed after one line.
                        DmxLineViewModel model = (DmxLineViewModel)e.Parameter;
                        this.ConnectNode(this.nodeToAssign, model);

                        if (this.nodeToAssign.CanBeAddedToMultipleDmxLines)
                        {
                            dmxSettings.nodeToAssign.AssignMode = ActionMode.ManuelInProcess;
                            this.DmxPromptDisplay = DmxPromptDisplay.AddNodeManuelInProcess;
                        }
                        else
                        {
                            dmxSettings.nodeToAssign.AssignMode = ActionMode.None;
                            this.DmxPromptDisplay = DmxPromptDisplay.None;
                        }

                        if (this.connectedNodesDisplay != null)
                        {
                            // Focus moves to the line that was just filled, if its container
                            // exists.
                            UIElement item = this.connectedNodesDisplay.ItemContainerGenerator.ContainerFromItem(model) as UIElement;
                            if (item != null)
                            {
                                item.Focus();
                            }
                        }

                        this.FillConnectedAndAvailableDmxNodes();
                    }
                }
                else if (e.Parameter is DmxModuleViewModel)
                {
                    var module = (DmxModuleViewModel)e.Parameter;
                    // In clear mode, a tap on a module disconnects, from every line, the nodes
                    // whose Type equals the module's Type. The try sits inside the line loop, so a
                    // fault skips only the rest of that line; the mode, prompt, view check and
                    // refresh run once for each line.
                    if (dmxSettings.ClearDmxLinesActionMode == ActionMode.Manuel
                        || dmxSettings.ClearDmxLinesActionMode == ActionMode.ManuelInProcess)
                    {
                        // disconnect (or remove from the line if opened) all connected nodes
                        foreach (DmxLineViewModel line in dmxSettings.DmxLines)
                        {
                            try
                            {
                                foreach (DmxNodeViewModel node in line.Nodes)
                                {
                                    if (node.Type == module.Type)
                                    {
                                        DmxController.Dmx.DisconnectNode(node.Info.DfeNodeId, node.Info.ModuleId, node.Info.Id);
                                    }
                                }
                            }
                            catch (FaultException<TitanException> ex)
                            {
                                ExceptionManager.LogException((System.Exception)ex);
                            }
                            dmxSettings.ClearDmxLinesActionMode = ActionMode.ManuelInProcess;
                            this.DmxPromptDisplay = DmxPromptDisplay.ClearManuelInProcess;
                            // close the view if the node in view is deleted
                            this.ClosePropertyViewIfNodeOnViewDeleted();
                            this.FillConnectedAndAvailableDmxNodes();
                        }
                    }
                }
                else if (e.Parameter is DmxNodeViewModel)
                {
                    // In clear mode, a tap on a node disconnects just that node and closes the
                    // view if it was showing this node.
                    if (dmxSettings.ClearDmxLinesActionMode == ActionMode.Manuel
                        || dmxSettings.ClearDmxLinesActionMode == ActionMode.ManuelInProcess)
                    {
                        // disconnect (or remove from the line if opened) all connected nodes
                        DmxNodeViewModel model = (DmxNodeViewModel)e.Parameter;
                        try
                        {
                            DmxController.Dmx.DisconnectNode(model.Info.DfeNodeId, model.Info.ModuleId, model.Info.Id);
                            if (model.NodePropertiesOnView == true)
                            {
                                this.IsPropertyViewOpen = false;
                                this.ContextNode = null;
                            }
                        }
                        catch (FaultException<TitanException> ex)
                        {
                            ExceptionManager.LogException((System.Exception)ex);
                        }

                        // close the view if its is in view
                        this.ClosePropertyViewIfNodeOnViewDeleted();
                        this.FillConnectedAndAvailableDmxNodes();
                    }
                    else if (this.lineConnectNodesTo != null && this.lineConnectNodesTo.ConnectNodes != ActionMode.None)
                    {
                        // Outside clear mode, with a line in connect mode, a tapped node is
                        // connected to that line only if it is available. The lists refresh either
                        // way.
                        DmxNodeViewModel model = (DmxNodeViewModel)e.Parameter;
                        if (model.IsAvailable)
                        {
                            this.ConnectNode(model, this.lineConnectNodesTo);
                        }

                        this.FillConnectedAndAvailableDmxNodes();
                    }
                }
            }
        }

        /// <summary>
        /// A node that can sit on several lines is created anew on the line when a universe is
        /// known; otherwise the existing node is connected. Example: AssignNodeUniverse -1 with a
        /// node Universe of "3" calls CreateNode with the line's assigned node id, the type, the
        /// line number, AssignNodeQuantity and 3. AssignNodeUniverse 7 uses 7 whatever the property
        /// says. Faults are logged and not rethrown, so callers carry on and rely on their refresh.
        /// </summary>
        private void ConnectNode(DmxNodeViewModel node, DmxLineViewModel line)
        {
            try
            {
                if (node.CanBeAddedToMultipleDmxLines)
                {
                    int universe = this.AssignNodeUniverse;
                    if (this.AssignNodeUniverse < 0)
                    {
                        // get the current universe and keep it
                        var nodeUniverseProp = node.Info.Properties.Where(item => item.PropertyId == DmxNodeProperties.Universe).FirstOrDefault();
                        if (nodeUniverseProp != null)
                        {
                            int parsedUniverse;
                            if (int.TryParse(Convert.ToString(nodeUniverseProp.Value), out parsedUniverse))
                            {
                                universe = parsedUniverse;
                            }
                        }
                    }

                    // A universe of 0 or more creates AssignNodeQuantity new nodes on the line,
                    // while a negative universe falls back to connecting the existing node.
                    if (universe >= 0)
                    {
                        // create a new node on the line
                        DmxController.Dmx.CreateNode(line.Info.AssignedNodeId, node.Type, line.Line, this.AssignNodeQuantity, universe);
                    }
                    else
                    {
                        // connect to the line
                        DmxController.Dmx.ConnectNode(line.Info.AssignedNodeId, node.Info.ModuleId, node.Info.Id, line.Line);
                    }
                }
                else
                {
                    // connect to the line
                    DmxController.Dmx.ConnectNode(line.Info.AssignedNodeId, node.Info.ModuleId, node.Info.Id, line.Line);
                }
            }
            catch (FaultException<TitanException> ex)
            {
                ExceptionManager.LogException((System.Exception)ex);
            }
        }

        /// <summary>
        /// Checks the availability of the nodes and keeps the view in sync with the current state
        /// </summary>
        protected void UpdateNodeAvailability()
        {
            // Resyncs availability from the controller. Every node view model is marked
            // unavailable, then each node the controller reports for the selected device is
            // matched by module id and node id and marked available. Nodes for unknown modules or
            // ids are ignored. Modules is then replaced by a new collection holding the same
            // module objects, and nothing happens with no selected device.
            if (this.SelectedTitanNetNode != null)
            {
                // get all the available nodes from the controller.
                List<DmxNodeInformation> availableNodes = new List<DmxNodeInformation>(DmxController.Dmx.GetDmxNodes(this.SelectedTitanNetNode.DeviceId, AcwDmxNodeFilter.All));

                // Create a list from Modules, this is so we can modify the nodes availability
                // with doing it to the module collection, that will cause updates to UI
                List<DmxModuleViewModel> modules = new List<DmxModuleViewModel>(this.Modules);

                // build the list of the modules
                foreach (var module in modules)
                {
                    foreach (var node in module.Nodes)
                    {
                        node.IsAvailable = false;
                    }
                }

                foreach (var node in availableNodes)
                {
                    foreach (var module in modules)
                    {
                        // Only the first module with a matching id is searched, and the inner
                        // break stops at the first node whose id matches.
                        if (module.Info.Id == node.ModuleId)
                        {
                            foreach (var vmNode in module.Nodes)
                            {
                                if (node.Id == vmNode.Info.Id)
                                {
                                    vmNode.IsAvailable = true;
                                    break;
                                }
                            }

                            // just stop per module
                            break;
                        }
                    }
                }

                // set the modules
                this.Modules = new ObservableCollection<DmxModuleViewModel>(modules);
            }
        }

        /// <summary>
        /// Runs for mouse downs that reach this control unhandled, as set up in the constructor.
        /// </summary>
        private void OnMouseDownCancelOperation(object sender, RoutedEventArgs e)
        {
            this.CancelOperation();
        }

        /// <summary>
        /// Disarms the node, module, line and clear modes and hides the prompt. The fields keep
        /// pointing at the last objects, whose modes are now None.
        /// </summary>
        private void CancelOperation()
        {
            if (this.nodeToAssign != null)
            {
                this.nodeToAssign.AssignMode = ActionMode.None;
            }
            if (this.moduleToAutoAssign != null)
            {
                this.moduleToAutoAssign.AssignMode = ActionMode.None;
            }
            if (this.lineConnectNodesTo != null)
            {
                this.lineConnectNodesTo.ConnectNodes = ActionMode.None;
            }

            this.ClearDmxLinesActionMode = ActionMode.None;
            this.DmxPromptDisplay = DmxPromptDisplay.None;
        }

        #endregion Auxillary Methods
    }
}
