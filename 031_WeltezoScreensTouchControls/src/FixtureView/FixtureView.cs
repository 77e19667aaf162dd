/*
 * A WPF templated control that lists the controls of one selected fixture as grid rows grouped by
 * sub-fixture, and shows the revision history from that fixture's personality. The menu manager,
 * the handle, icon and fixture controllers, the selected handle and any pending limit edit all
 * arrive through the Properties collection in OnPropertiesChanged. Choosing a fixture registers
 * the view with the handle, fills the shared view model and sets FixtureInfo, and a new
 * FixtureInfo rebuilds the rows through SynchroniseControlsWithFixture. Tapping a grid cell either
 * toggles invert or freeze, or stores the limit context in the Limit* properties and fires an edit
 * event; a later LimitChanged from the fixture controller sends the chosen limit. Property setters
 * and Dispose attach and detach the event handlers on the controllers and the grid.
 */
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Personality;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.ViewModels;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console.PanelHardware;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Weltezo.Screens.Touch.Controls.FixtureView
{
    /// <summary>
    /// Control to show fixture View
    /// </summary>
    [LayoutControl("FixtureView")]
    public class FixtureView : SkinableScreenControl
    {
        #region Fields

        /// <summary>
        /// Holds the view model that describes the selected handle; SetSelectedFixture creates it
        /// once and afterwards only repoints it.
        /// </summary>
        public static readonly DependencyProperty FixtureViewModelReferenceProperty = DependencyProperty.Register("FixtureViewModelReference", typeof(FixtureViewModel), typeof(FixtureView), new UIPropertyMetadata(null));

        /// <summary>
        /// One view model per control row; SynchroniseControlsWithFixture disposes the old rows and
        /// refills the list in channel order for every new FixtureInfo.
        /// </summary>
        public static readonly DependencyProperty ControlViewModelListProperty = DependencyProperty.Register("ControlViewModelList", typeof(ObservableCollection<FixtureControlViewModel>), typeof(FixtureView), new UIPropertyMetadata(null));

        /// <summary>
        /// View over ControlViewModelList grouped by SubFixtureId; each rebuild replaces it with a
        /// new instance, so anything bound to it must follow this property rather than hold an old
        /// instance.
        /// </summary>
        public static readonly DependencyProperty GroupedControlViewModelListProperty = DependencyProperty.Register("GroupedControlViewModelList", typeof(ListCollectionView), typeof(FixtureView), new UIPropertyMetadata(null));

        /// <summary>
        /// Revision history entries copied from the cached personality of the fixture's model.
        /// </summary>
        public static readonly DependencyProperty HistoryListProperty = DependencyProperty.Register("HistoryList", typeof(ObservableCollection<History>), typeof(FixtureView), new UIPropertyMetadata(null));

        /// <summary>
        /// Selected tab of the view; it defaults to ChannelGridView and is changed by the
        /// SelectFixtureViewTab command.
        /// </summary>
        public static readonly DependencyProperty ChannelGridProperty = DependencyProperty.Register("ChannelGrid", typeof(FixtureViewType), typeof(FixtureView), new UIPropertyMetadata(FixtureViewType.ChannelGridView));

        /// <summary>
        /// The column's value decides what a tapped cell does: UpperLimit and LowerLimit open limit editing,
        /// while Inverted and Frozen toggle at once.
        /// </summary>
        public static readonly DependencyProperty ControlPropertyProperty = DependencyProperty.RegisterAttached("ControlProperty", typeof(FixtureControlProperties), typeof(FixtureView), new UIPropertyMetadata(FixtureControlProperties.DmxOffset));

        /// <summary>
        /// Handle this view is registered with as an info client; change it only through
        /// SetSelectedFixture so that registering and deregistering stay paired.
        /// </summary>
        private FixtureHandle selectedFixture = null;

        private HandleController handles = null;

        private IconController icons = null;

        private FixtureController fixtures = null;
        
        /// <summary>
        /// Grid found in the template; the Grid setter keeps the SelectedCellsChanged handler
        /// attached to one grid at a time.
        /// </summary>
        private DataGrid channeldGridReference = null;

        private FixtureStateInfo fixtureInfo = null;

        /// <summary>
        /// Routed command whose parameter chooses the ChannelGrid tab; the constructor binds it.
        /// </summary>
        public static RoutedUICommand SelectFixtureViewTab = new RoutedUICommand("Select Fixture View Tab", "SelectFixtureViewTab", typeof(FixtureView));

        #endregion


        static FixtureView()
        {
            // Makes WPF look up the default style, and with it the template that holds
            // SubFixturesGrid, by this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FixtureView), new FrameworkPropertyMetadata(typeof(FixtureView)));
        }

        public FixtureView()
        {
            // The collections are created here so that SetSelectedFixture and the rebuild can
            // clear and fill them without null checks; Dispose sets them to null again.
            this.ControlViewModelList = new ObservableCollection<FixtureControlViewModel>();
            this.HistoryList = new ObservableCollection<History>();
            this.CommandBindings.Add(new CommandBinding(SelectFixtureViewTab, SelectFixtureViewTabExecuted));
            // Relies on the actionProvider field initializer, which runs before this constructor
            // body, so Provider is not null here.
            RegisterInterfaces();
        }

        #region Action Interface Overrides

        /// <summary>
        /// Registers this control's actions and events; it is replaced and disposed through
        /// Provider.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();

        #endregion

        #region Control Overrides

        /// <summary>
        /// Allows binding of Fixture View to Titan Handles
        /// </summary>
        public HandleController Handles
        {
            get { return handles; }
            set
            {
                // Moves the HandleReleased and HandlesReset subscriptions from the old controller
                // to the new one, so a replaced or cleared controller no longer calls back into
                // this view.
                if (handles != value)
                {
                    if (handles != null)
                    {
                        handles.HandleReleased -= handles_HandleReleased;
                        handles.HandlesReset -= OnHandlesReset;
                    }
                    handles = value;
                    if (handles != null)
                    {
                        handles.HandleReleased += handles_HandleReleased;
                        handles.HandlesReset += OnHandlesReset;
                    }
                }
            }
        }

        /// <summary>
        /// Allows binding of Fixture View to Titan Icons
        /// </summary>
        public IconController Icons
        {
            get { return icons; }
            set { if (icons != value) { icons = value; } }
        }

        public FixtureController Fixtures
        {
            get { return fixtures; }
            set
            {
                // Keeps LimitChanged subscribed on the current controller only; that event
                // completes a limit edit that was started from the grid.
                if (fixtures != value)
                {
                    if (fixtures != null)
                    {
                        fixtures.LimitChanged -= this.OnLimitChanged;
                    }
                    fixtures = value;
                    if (fixtures != null)
                    {
                        fixtures.LimitChanged += this.OnLimitChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Property to reference selected fixture.
        /// </summary>
        public FixtureHandle SelectedFixture
        {
            get { return selectedFixture; }
            set
            {
                // For a non-null handle, SetSelectedFixture already sets FixtureInfo, so the
                // assignment below meets the same object and causes no second rebuild; for null it
                // only clears the stored info.
                if (selectedFixture != value)
                {
                    SetSelectedFixture(value);
                    if (value != null)
                    {
                        FixtureInfo = value.Info;
                    }
                    else FixtureInfo = null;
                }
            }
        }

        public FixtureViewModel FixtureViewModelReference
        {
            get { return (FixtureViewModel)GetValue(FixtureViewModelReferenceProperty); }
            set { SetValue(FixtureViewModelReferenceProperty, value); }
        }

        public ObservableCollection<FixtureControlViewModel> ControlViewModelList
        {
            get { return (ObservableCollection<FixtureControlViewModel>)GetValue(ControlViewModelListProperty); }
            set { SetValue(ControlViewModelListProperty, value); }
        }

        public ListCollectionView GroupedControlViewModelList
        {
            get { return (ListCollectionView)GetValue(GroupedControlViewModelListProperty); }
            set { SetValue(GroupedControlViewModelListProperty, value); }
        }

        public ObservableCollection<History> HistoryList
        {
            get { return (ObservableCollection<History>)GetValue(HistoryListProperty); }
            set { SetValue(HistoryListProperty, value); }
        }

        public FixtureViewType ChannelGrid
        {
            get { return (FixtureViewType)GetValue(ChannelGridProperty); }
            set { SetValue(ChannelGridProperty, value); }
        }

        public FixtureStateInfo FixtureInfo
        {
            get { return fixtureInfo; }
            set
            {
                // Null clears the stored info object without a rebuild; only a different non-null
                // value rebuilds the controls.
                if (fixtureInfo != value)
                {
                    fixtureInfo = value;
                    if (value != null)
                        SynchroniseControlsWithFixture();
                }
            }
        }

        /// <summary>
        /// Reference to grid if defined in template
        /// </summary>
        public DataGrid Grid
        {
            get { return channeldGridReference; }
            set
            {
                if (channeldGridReference != value)
                {
                    if (channeldGridReference != null)
                    {
                        channeldGridReference.SelectedCellsChanged -= Grid_SelectedCellsChanged;
                    }
                    channeldGridReference = value;
                    if (channeldGridReference != null)
                    {
                        channeldGridReference.SelectedCellsChanged += Grid_SelectedCellsChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Called whenever the template is applied
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();
                // FindName returns null when the template has no element named SubFixturesGrid,
                // and the as-cast yields null for an element that is not a DataGrid; in either
                // case the Grid setter unhooks any previous grid.
                this.Grid = this.Template.FindName("SubFixturesGrid", this) as DataGrid;
            }
            catch (Exception ex)
            {
                // Template errors are logged instead of thrown, which leaves Grid unchanged.
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Sets the selected fixture handle and updates view model
        /// </summary>
        /// <param name="fixtureHandle"></param>
        private void SetSelectedFixture(FixtureHandle fixtureHandle)
        {
            if (selectedFixture != null)
            {
                // Registration is per handle, so the old handle is released before the field
                // changes.
                selectedFixture.DeRegisterInfoClient(this);
            }
            selectedFixture = fixtureHandle;
            if (selectedFixture != null)
            {
                selectedFixture.RegisterInfoClient(this);
                // The view model is created once and then reused; each selection copies the
                // current controllers onto it, so Handles and Icons must be set before a fixture
                // is chosen.
                if (FixtureViewModelReference == null)
                {
                    FixtureViewModelReference = new FixtureViewModel();
                }
                FixtureViewModelReference.Controller = this.Handles;
                FixtureViewModelReference.IconController = this.Icons;
                FixtureViewModelReference.Handle = fixtureHandle;
                FixtureViewModelReference.ShowHalo = HandleHaloView.Custom;
                // Triggers the rebuild through the FixtureInfo setter when this info object
                // differs from the stored one.
                this.FixtureInfo = this.selectedFixture.Info;
            }
            else
            {
                // With no fixture, the rows are disposed, both lists are emptied and the
                // personality cache is cleared, which needs Fixtures to be set.
                foreach (FixtureControlViewModel controlVM in this.ControlViewModelList)
                {
                    controlVM.Dispose();
                }
                this.ControlViewModelList.Clear();
                this.HistoryList.Clear();
                Fixtures.PersonalityCache.ClearPersonality();
            }
        }

        #endregion

        #region Fixture Updating

        /// <summary>
        /// Points the given view model at the handle and takes the handle's info as FixtureInfo,
        /// which rebuilds the rows when that info object is new.
        /// </summary>
        private void UpdateFixture(FixtureHandle handle, FixtureViewModel fixtureViewModel)
        {
            if (handle != null)
            {
                fixtureViewModel.Handle = handle;
            }
            else
            {
                fixtureViewModel.Handle = null;
            }
            FixtureInfo = handle.Info;
        }

        /// <summary>
        /// Rebuilds the rows, the grouped view and the history for the current FixtureInfo. A
        /// fixture without cells yields rows in a single group. A fixture with cells yields rows
        /// for itself and for each cell, grouped by sub-fixture id.
        /// </summary>
        private void SynchroniseControlsWithFixture()
        {
            FixtureInformation fixture = FixtureInfo == null ? null : FixtureInfo.FixtureInfo;
            // When FixtureInfo or its inner FixtureInfo is null, the existing rows, grouped view
            // and history are left as they are.
            if (fixture != null)
            {
                // Old rows are disposed before the list is cleared.
                foreach (FixtureControlViewModel controlVM in this.ControlViewModelList)
                {
                    controlVM.Dispose();
                }
                this.ControlViewModelList.Clear();
                SortedDictionary<int, FixtureControlViewModel> mergedControls = null;
                // Fixture without cells: rows are collected in a SortedDictionary keyed by DMX
                // channel, so the list ends up in address order.
                if (fixture.Cells.Count <= 0)
                {
                    mergedControls = new SortedDictionary<int, FixtureControlViewModel>();
                    foreach (FixtureControlStateInfo controlInfo in FixtureInfo.ControlMap.Values)
                    {
                        // The dimmer control gets one row for each dimmer address returned by the
                        // fixture controller, each row marked IsDimmer, instead of one row at the
                        // fixture address.
                        if (controlInfo.ControlInfo.Id == (int)FixtureControlId.Dimmer)
                        {
                            foreach (DmxAssignment dimmerDMX in Fixtures.GetFixtureDimmerAddresses(fixture.Id))
                            {
                                // Rows are made only for fixtures whose output is DMX; for any
                                // other output the dictionary stays empty and so does the list.
                                if (fixture.DmxAddress.Output == ControlOutputSink.Dmx)
                                {
                                    FixtureControlViewModel newControl = new FixtureControlViewModel();
                                    newControl.IsDimmer = true;
                                    newControl.DmxAddress = dimmerDMX;
                                    newControl.ControlInfo = controlInfo;
                                    newControl.SubFixtureId = FixtureInfo.FixtureId;
                                    // Keyed by the dimmer address itself; SortedDictionary.Add
                                    // throws when the key is already present.
                                    mergedControls.Add(dimmerDMX.AbsoluteAddress(), newControl);
                                }
                            }
                        }
                        else if (fixture.DmxAddress.Output == ControlOutputSink.Dmx)
                        {
                            FixtureControlViewModel newControl = new FixtureControlViewModel();
                            newControl.DmxAddress = fixture.DmxAddress;
                            newControl.ControlInfo = controlInfo;
                            newControl.SubFixtureId = FixtureInfo.FixtureId;
                            // Controls whose ChannelOffsets text is empty are left out. The key is
                            // the fixture's AbsoluteAddress() plus the first channel offset: with
                            // an address of 100 and a first offset of 2 the key is 102, which
                            // places the row after one keyed 101.
                            if (newControl.ChannelOffsets != string.Empty)
                                mergedControls.Add(fixture.DmxAddress.AbsoluteAddress() + newControl.ControlInfo.ControlInfo.ChannelOffsets[0], newControl);
                        }
                    }
                    // SortedDictionary enumerates in ascending key order, and that order becomes
                    // the row order.
                    foreach (KeyValuePair<int, FixtureControlViewModel> item in mergedControls)
                    {
                        this.ControlViewModelList.Add(item.Value);
                    }
                }
                else
                {
                    // Fixture with cells: the fixture's own id followed by its cell ids, each
                    // turned into a handle; GetFixtureHandle can yield null for an id.
                    IEnumerable<FixtureHandle> mergedFixtureList = fixture.Id.ToEnumerable().Concat(fixture.Cells.Keys).Select(subFixtureId => Fixtures.GetFixtureHandle(subFixtureId));
                    int cell = 0;
                    // Handles are ordered by their absolute DMX address, and null handles get
                    // int.MaxValue so they sort after the others. For ids 10, 11 and 12 at
                    // addresses 200, 100 and 150 the order is 11, 12, 10, and their rows get Cell
                    // 0, 1 and 2.
                    foreach(FixtureHandle subFixtureHandle in mergedFixtureList.OrderBy(item => item != null ? item.Info.FixtureInfo.DmxAddress.AbsoluteAddress() : int.MaxValue))
                    {
                        // A fresh dictionary for each handle sorts rows only within that handle;
                        // the handles keep the order chosen above.
                        mergedControls = new SortedDictionary<int, FixtureControlViewModel>();
                        if (subFixtureHandle != null)
                        {
                            foreach (FixtureControlStateInfo controlInfo in subFixtureHandle.Info.ControlMap.Values)
                            {
                                FixtureControlViewModel newControl = new FixtureControlViewModel();
                                newControl.Cell = cell;
                                newControl.DmxAddress = subFixtureHandle.Info.FixtureInfo.DmxAddress;
                                newControl.ControlInfo = controlInfo;
                                // Rows are grouped by the control's own fixture id, which gives
                                // one group per sub-fixture.
                                newControl.SubFixtureId = controlInfo.FixtureId;
                                if (newControl.ChannelOffsets != string.Empty)
                                    mergedControls.Add(subFixtureHandle.Info.FixtureInfo.DmxAddress.AbsoluteAddress() + newControl.ControlInfo.ControlInfo.ChannelOffsets[0], newControl);
                            }
                            foreach (KeyValuePair<int, FixtureControlViewModel> item in mergedControls)
                            {
                                this.ControlViewModelList.Add(item.Value);
                            }
                        }
                        // Incremented even for a null handle; because null handles are ordered
                        // last, this does not shift the Cell index of any real handle.
                        cell++;
                    }
                }
                // A new grouped view is built over the refilled list on every rebuild.
                this.GroupedControlViewModelList = new ListCollectionView(this.ControlViewModelList);
                this.GroupedControlViewModelList.GroupDescriptions.Add(new PropertyGroupDescription("SubFixtureId"));
                try
                {
                    // Personalities are cached by model; the text is fetched from the fixture
                    // service only when the model is missing, then parsed into the cache.
                    if (!Fixtures.PersonalityCache.Personalities.ContainsKey(FixtureInfo.Model))
                    {
                        string personality = Fixtures.TitanFixtures.GetFixturePersonality(FixtureInfo.Manufacturer, FixtureInfo.Model, FixtureInfo.Mode);
                        Fixtures.PersonalityCache.ParsePersonality(FixtureInfo.Model, personality);
                    }
                }
                catch (FaultException)
                { 
                }

                // A FaultException from the fetch is ignored; the model then stays absent from the
                // cache and the history list below stays empty.
                this.HistoryList.Clear();
                Weltezo.Personality.Fixture personalityHandle;
                // History is refilled from the cached personality for the model, when one exists.
                if (Fixtures.PersonalityCache.Personalities.TryGetValue(FixtureInfo.Model, out personalityHandle))
                {
                    foreach (History item in personalityHandle.History)
                    {
                        this.HistoryList.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// When the selected fixture's handle is released, the FixtureView window is pushed or
        /// reloaded on mainWindowStack and a CloseWindow select input is injected into the menus.
        /// </summary>
        private void handles_HandleReleased(object sender, HandleReleasedEventArgs e)
        {
            if (e.Handle == SelectedFixture)
            {
                this.Menus.PushOrReloadMenu("mainWindowStack", "Windows.FixtureView");
                this.Menus.InjectInput(MenuEventTypes.OnSelect, "CloseWindow", PanelItem.NoGroupValue, 0);
            }
        }

        /// <summary>
        /// The reset may arrive off the UI thread, so the work is queued on the dispatcher.
        /// </summary>
        private void OnHandlesReset(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (SelectedFixture != null)
                {
                    // Calls SetSelectedFixture directly, bypassing the equality check in the
                    // SelectedFixture setter, so the handle fetched again by id is registered and
                    // the view model is repointed; a null result clears the rows.
                    SetSelectedFixture(Fixtures.GetFixtureHandle(SelectedFixture.FixtureId));
                }
            }));
        }

        #endregion

        #region Titan Action List

        protected ActionProvider Provider
        {
            get { return this.actionProvider; }
            // Disposes the previous provider before replacing it; Dispose assigns null here to
            // release it.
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
        /// Gets or sets the menu manager for this page.
        /// </summary>
        public MenuManager Menus { get; set; }

        private void RegisterInterfaces()
        {
            // Registers this control's actions under the FixtureView name, then the events that
            // the grid and the command handler fire through ContextExecutor.
            Provider.RegisterActions(this, "FixtureView");

            Provider.TryRegisterEvent("FixtureView.FreezeFixtureControl");
            Provider.TryRegisterEvent("FixtureView.InvertFixtureControl");
            Provider.TryRegisterEvent("FixtureView.EditLimit");
            Provider.TryRegisterEvent("FixtureView.InvalidControl");
            Provider.TryRegisterEvent("FixtureView.SetFixtureControlLimit");
            Provider.TryRegisterEvent("FixtureView.ResetMenus");
        }

        /// <summary>
        /// Called when the properties collection has changed.  Checks for any new properties with matching keys.
        /// We check to see if we're on the UI thread, because anything that derives from UserControl is always
        /// on the UI thread.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            // Properties can change on any thread; off the UI thread, this call is queued again on
            // the dispatcher and runs there.
            if (this.Dispatcher.CheckAccess())
            {
                if (this.Properties != null)
                {
                    base.OnPropertiesChanged();

                    // Handles, Icons and Fixtures are read before SelectedViewFixtureHandle, so
                    // selecting a fixture finds the controllers it copies onto the view model and
                    // uses for the rebuild.
                    if (this.Properties.ContainsKey("MenuManager"))
                    {
                        this.Menus = (MenuManager)this.Properties["MenuManager"].Value;
                    }

                    if (this.Properties.ContainsKey("HandleController"))
                    {
                        // The as-casts give null for a value of another type, and the setter then
                        // detaches the current controller.
                        this.Handles = this.Properties["HandleController"].Value as HandleController;
                    }

                    if (this.Properties.ContainsKey("IconController"))
                    {
                        this.Icons = this.Properties["IconController"].Value as IconController;
                    }
                    if (this.Properties.ContainsKey("Fixtures"))
                    {
                        this.Fixtures = this.Properties["Fixtures"].Value as FixtureController;
                    }
                    if (this.Properties.ContainsKey("SelectedViewFixtureHandle"))
                    {
                        this.SelectedFixture = this.Properties["SelectedViewFixtureHandle"].Value as FixtureHandle;
                    }
                    if (this.Properties.ContainsKey("LimitControlName"))
                    {
                        this.LimitControlName = (string)this.Properties["LimitControlName"].Value;
                    }
                    if (this.Properties.ContainsKey("LimitType"))
                    {
                        // A value that is null or not a bool becomes false, which means lower
                        // limit.
                        this.LimitType = (this.Properties["LimitType"].Value as bool?) ?? default(bool);
                    }
                    if (this.Properties.ContainsKey("LimitControlId"))
                    {
                        // The direct casts need the stored values to be boxed exactly as int and
                        // as float.
                        this.LimitControlId = (int)this.Properties["LimitControlId"].Value;
                    }
                    if (this.Properties.ContainsKey("LimitFixtureId"))
                    {
                        this.LimitFixtureId = (int)this.Properties["LimitFixtureId"].Value;
                    }
                    if (this.Properties.ContainsKey("LimitValue"))
                    {
                        this.LimitValue = (float)this.Properties["LimitValue"].Value;
                    }
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new VoidHandler(this.OnPropertiesChanged));
            }
        }

        #endregion

        /// <summary>
        /// Handles a tap on the grid. Only the first added cell counts, and the ControlProperty of
        /// its column decides the action.
        /// </summary>
        private void Grid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (e.AddedCells.Count > 0)
            {
                // Menus are reset before any limit edit or toggle event fires.
                this.ContextExecutor.FireEvent("FixtureView.ResetMenus");
                DataGridColumn column = e.AddedCells[0].Column;
                FixtureControlViewModel control = (FixtureControlViewModel)e.AddedCells[0].Item;
                if (control != null)
                {
                    // Columns without the attached value read DmxOffset, for which
                    // SetFixtureControlPropertyValue has no case, so tapping them fires nothing
                    // further.
                    FixtureControlProperties mode = GetControlProperty(column);
                    if (mode == FixtureControlProperties.UpperLimit || mode == FixtureControlProperties.LowerLimit)
                    {
                        // The limit context goes into the Limit* properties, which also write it
                        // into Properties, so the limit edit can read it and SetLimit can send it
                        // later.
                        this.LimitFixtureId = control.SubFixtureId;
                        this.LimitControlName = control.ControlInfo.ControlInfo.Name;
                        this.LimitControlId = control.ControlInfo.ControlInfo.Id;
                        this.LimitType = mode == FixtureControlProperties.UpperLimit;
                        // LimitType true means upper limit; the starting value is the row's
                        // current value for that limit.
                        this.LimitValue = LimitType ? control.UpperLimit : control.LowerLimit;
                        // A control whose live level has a null range cannot have its limits
                        // edited, so InvalidControl fires instead of EditLimit.
                        if (control.ControlInfo.ControlInfo.LiveLevel.RangeValue.IsNullRange)
                        {
                            this.ContextExecutor.FireEvent("FixtureView.InvalidControl");
                        }
                        else
                        {
                            this.ContextExecutor.FireEvent("FixtureView.EditLimit");
                        }
                    }
                    else
                    {
                        SetFixtureControlPropertyValue(control.SubFixtureId, control.ControlInfo.ControlInfo.Id, mode, control);
                    }
                }
                // Clearing the selection lets the same cell be tapped again; the change this
                // raises carries no added cells, so the Count check stops the handler there.
                if (Grid != null)
                {
                    Grid.SelectedCells.Clear();
                }
            }
        }

        /// <summary>
        /// Builds the event parameters for a single fixture and control, then fires the event that
        /// matches property.
        /// </summary>
        private void SetFixtureControlPropertyValue(int fixtureId, int controlId, FixtureControlProperties property, FixtureControlViewModel viewModel)
        {
            List<int> fixtures = new List<int>();
            fixtures.Add(fixtureId);
            List<ActionParameter> parameters = new List<ActionParameter>();
            parameters.Add(new ActionParameter("fixtures", fixtures));
            parameters.Add(new ActionParameter("control", controlId));
            switch (property)
            {
                case FixtureControlProperties.Inverted:
                    // Toggles send the opposite of the row's current state, so a row with Inverted
                    // false sends true.
                    parameters.Add(new ActionParameter("value", !viewModel.Inverted));
                    this.ContextExecutor.FireEvent("FixtureView.InvertFixtureControl", parameters.ToArray());
                    break;
                case FixtureControlProperties.Frozen:
                    parameters.Add(new ActionParameter("value", !viewModel.Frozen));
                    this.ContextExecutor.FireEvent("FixtureView.FreezeFixtureControl", parameters.ToArray());
                    break;
                case FixtureControlProperties.LowerLimit:
                case FixtureControlProperties.UpperLimit:
                    // Limits send the stored LimitValue rather than a value from the row, together
                    // with whether it is the upper limit.
                    parameters.Add(new ActionParameter("value", this.LimitValue));
                    parameters.Add(new ActionParameter("upperLimit", property == FixtureControlProperties.UpperLimit));
                    this.ContextExecutor.FireEvent("FixtureView.SetFixtureControlLimit", parameters.ToArray());
                    break;
            }
        }

        #region Cell Properties
        /// <summary>
        /// Defines what style we want to show in the field
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static FixtureControlProperties GetControlProperty(DependencyObject obj)
        {
            // Reads the attached ControlProperty, as Grid_SelectedCellsChanged does for a column;
            // an object that never had it set returns DmxOffset.
            return (FixtureControlProperties)obj.GetValue(ControlPropertyProperty);
        }
        /// <summary>
        /// Sets what style we want to show in the field
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetControlProperty(DependencyObject obj, FixtureControlProperties value)
        {
            obj.SetValue(ControlPropertyProperty, value);
        }

        #endregion

        #region Command Events

        private void SelectFixtureViewTabExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter must be a boxed FixtureViewType; the cast throws for anything
            // else, including null.
            ChannelGrid = (FixtureViewType)e.Parameter;
            this.ContextExecutor.FireEvent("FixtureView.ResetMenus");
        }

        #endregion

        public override void Dispose()
        {
            // SelectedFixture is cleared first: that deregisters from the handle, disposes the
            // rows and uses Fixtures to clear the personality cache, so it must come before
            // Fixtures = null.
            SelectedFixture = null;
            FixtureInfo = null;
            Menus = null;
            Fixtures = null;
            ControlViewModelList = null;
            HistoryList = null;
            GroupedControlViewModelList = null;
            // Setting Provider, Handles and Grid to null disposes the provider and, through their
            // setters, unhooks the handle and grid event handlers.
            Provider = null;
            Handles = null;
            Grid = null;

            base.Dispose();
        }

        #region Limit Properties
        public void OnLimitChanged(object sender, EventArgs<float> e)
        {
            // The fixture controller raises this when a limit changes; the value is applied on the
            // UI thread, queued through the dispatcher when the call comes from another thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new FloatHandler(this.SetLimit), e.Data);
                return;
            }
            SetLimit(e.Data);
        }

        private void SetLimit(float limit)
        {
            if (this.LimitValue != limit)
            {
                this.LimitValue = limit;
            }
            // The row is found by control name, taking the first match; it only decides whether to
            // send, because the event carries LimitFixtureId and LimitControlId and the limit case
            // reads no values from the row.
            FixtureControlViewModel fixtureControlViewModel = ControlViewModelList.Where(c => c.ControlInfo.ControlInfo.Name == LimitControlName).FirstOrDefault();
            if (fixtureControlViewModel != null)
            {
                // Sends the stored LimitValue as the upper or lower limit, according to LimitType.
                SetFixtureControlPropertyValue(this.LimitFixtureId, this.LimitControlId, this.LimitType ? FixtureControlProperties.UpperLimit : FixtureControlProperties.LowerLimit, fixtureControlViewModel);
            }
        }

        /// <summary>
        /// The Limit* properties hold the context of the pending limit edit; on a real change, each
        /// setter also writes the value into the Properties entry of the same name that
        /// OnPropertiesChanged reads.
        /// </summary>
        private string limitControlName = string.Empty;
        public string LimitControlName
        {
            get
            {
                return this.limitControlName;
            }
            set
            {
                if (this.limitControlName != value)
                {
                    limitControlName = value;
                    this.Properties["LimitControlName"].Value = value;
                }
            }
        }
        private bool limitType = false;
        public bool LimitType
        {
            get
            {
                return this.limitType;
            }
            set
            {
                if (this.limitType != value)
                {
                    this.limitType = value;
                    this.Properties["LimitType"].Value = value;
                }
            }
        }

        /// <summary>
        /// Starts at -1 until a limit cell is tapped or the value arrives through Properties.
        /// </summary>
        private int limitControlId = -1;
        public int LimitControlId
        {
            get
            {
                return this.limitControlId;
            }
            set
            {
                if (this.limitControlId != value)
                {
                    limitControlId = value;
                    this.Properties["LimitControlId"].Value = value;
                }
            }
        }

        private int limitFixtureId = -1;
        public int LimitFixtureId
        {
            get
            {
                return this.limitFixtureId;
            }
            set
            {
                if (this.limitFixtureId != value)
                {
                    limitFixtureId = value;
                    this.Properties["LimitFixtureId"].Value = value;
                }
            }
        }
        /// <summary>
        /// Starts at -1 until a limit is chosen in the grid or received.
        /// </summary>
        private float limitValue = -1.0f;
        public float LimitValue
        {
            get
            {
                return this.limitValue;
            }
            set
            {
                if (this.limitValue != value)
                {
                    limitValue = value;
                    this.Properties["LimitValue"].Value = value;
                }
            }
        }

        #endregion
    }
}
