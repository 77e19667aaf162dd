/*
 * Hosts an effect grid whose rows are EffectGridElementViewModel instances and whose columns come
 * from header models. Subclasses supply FillElements; Fill then rebuilds the grid columns from
 * ColumnViewModels, putting the groups column last. Each row model turns its component's visible
 * menu properties into property view models, sorts them and assigns them to wheels. For selected
 * cells, FireEditPropertyEvent asks the script executor to start an on/off or wheel edit. Its
 * wheel callbacks are marshalled back onto the UI thread to change the assigned properties.
 * Property and fill work called from another thread is moved onto the dispatcher.
 */
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Property = Weltezo.Menus.Property;
using Weltezo.Menus.Keyboard;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.Controls.PixelEffectEditor;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.TextInput;
using Weltezo.Titan.PixelMapper;
using Weltezo.Titan.PixelMapper.Info;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Weltezo.Screens.Touch.Controls.EffectGridView
{
    public abstract class EffectGridView : SkinableScreenControl
    {
        public EffectGridView()
            : base()
        {
            ColumnViewModels = new List<EffectGridColumnHeaderViewModel>();
            // The registered default is a single collection shared by every instance, so each view
            // gets its own here. SetCurrentValue leaves any binding on the property in place.
            SetCurrentValue(EffectGroupsProperty, new ObservableCollection<EffectGroupViewModel>());
            this.FillDelegate = new VoidHandler(this.InvokeFill);

            // Registers the event name that ViewEffectGroupExecuted fires later.
            RegisterInterface();
            CommandBindings.Add(new CommandBinding(ViewEffectGroup, ViewEffectGroupExecuted));
        }

        protected virtual void RegisterInterface()
        {
            Provider.TryRegisterEvent("EffectGridControl.ViewEffectGroup");
        }

        protected ActionProvider actionProvider = new ActionProvider();
        /// <summary>
        /// Replacing the provider disposes the previous one first, so the view owns whatever
        /// provider it holds.
        /// </summary>
        protected ActionProvider Provider
        {
            get
            {
                return actionProvider;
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
        /// The wheel count passed to each wheel edit, taken from the WheelAllocation property.
        /// </summary>
        public int NumberOfWheels { get; set; }

        private DataGrid gridMainReference;

        public DataGrid Grid
        {
            get
            {
                return this.gridMainReference;
            }
            set
            {
                if (gridMainReference != value)
                {
                    this.gridMainReference = value;
                }
            }
        }

        protected override void OnPropertiesChanged()
        {
            // When called from another thread, the method re-queues itself on the dispatcher and
            // does nothing on the calling thread.
            if (this.Dispatcher.CheckAccess())
            {
                if (this.Properties != null)
                {
                    base.OnPropertiesChanged();

                    if (this.Properties.ContainsKey("WheelAllocation"))
                    {
                        NumberOfWheels = (int)this.Properties["WheelAllocation"].Value;
                    }

                    if (this.Properties.ContainsKey("GroupController"))
                    {
                       // The controller goes to EffectGroupViewModel through a static method, not
                       // to individual group models.
                       EffectGroupViewModel.SetGroupController(this.Properties["GroupController"].Value as GroupController);
                    }
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new VoidHandler(this.OnPropertiesChanged), new object[0]);
            }

        }

        protected void FireEditPropertyEvent()
        {

            if (this.Grid.SelectedCells.Count > 0)
            {
                // Iterates over a snapshot of the selection, so the loop is not affected if the
                // selection changes while events are fired.
                foreach (DataGridCellInfo cell in new List<DataGridCellInfo>(this.Grid.SelectedCells))
                {
                    var gridElement = cell.Item as EffectGridElementViewModel;

                    // Set for every visited cell, skipped ones included, so after several cells it
                    // refers to the last row visited.
                    ContextViewModel = gridElement;

                    var propertyColumn = cell.Column as EffectGridElementPropertyColumn;

                    // Skips cells outside property columns and columns this row has no property
                    // for. GetProperty returns an empty model rather than null for unknown ids.
                    if (propertyColumn == null || gridElement.GetProperty(propertyColumn.PropertyId) is ElementPropertyEmptyViewModel)
                    {
                        continue;
                    }

                    ElementPropertyViewModel property = gridElement.GetProperty(propertyColumn.PropertyId);

                    if (property == null)
                    {
                        continue;
                    }

                    if (property is ElementOnOffPropertyViewModel)
                    {
                        // On/off properties get their own edit event with the first underlying
                        // menu property as the source, and no wheel setup.
                        ContextExecutor.FireEvent("BeginOnOffEdit.MenuProperty", new ActionParameter("SourceProperty", property.ContextElement.Properties[0]));
                        continue;
                    }

                    // Only double, int and beat-count properties are edited on wheels. Other
                    // property kinds fall through without any event.
                    if (property is ElementDoublePropertyViewModel || property is ElementPropertyIntViewModel || property is ElementBeatCountPropertyViewModel)
                    {
                        ContextPropertyViewModel = property;

                        int count = 0;

                        // count++ numbers the wheel assignments in list order. For example, three
                        // assignments map to wheels 0, 1 and 2, each paired with its first
                        // underlying menu property.
                        var wheelParameters = new Titan.Controllers.WheelViewParameters(NumberOfWheels, String.Empty, String.Empty,
                            false,
                            property.WheelAssignments.ToDictionary(k => count++, v => v.ContextElement.Properties.FirstOrDefault()));

                        ContextExecutor.FireEvent("BeginWheelEdit.MenuProperty",
                            new ActionParameter("WheelChangedAction", new Action<double, int, bool, double>(
                                (delta, index, shiftEnabled, timeDelta) =>
                                {
                                    // Wheel indexes past the assigned list are ignored. The change
                                    // runs synchronously through Dispatcher.Invoke, so the
                                    // property is modified on the thread that owns the view.
                                    if (index < property.WheelAssignments.Count)
                                    {
                                        this.Dispatcher.Invoke(new Action(() =>
                                        {
                                            var prop = property.WheelAssignments[index];
                                            if (prop != null)
                                            {
                                                prop.IncrementValue(delta, shiftEnabled);
                                            }
                                        }));
                                    }
                                })),
                            new ActionParameter("WheelStepAction", new Action<double, int, bool, double>(
                                (delta, index, shiftEnabled, timeDelta) =>
                                {
                                    // Uses the same guard and marshalling as the change callback,
                                    // but calls StepValue instead of IncrementValue.
                                    if (index < property.WheelAssignments.Count)
                                    {
                                        this.Dispatcher.Invoke(new Action(() =>
                                        {
                                            var prop = property.WheelAssignments[index];
                                            if (prop != null)
                                            {
                                                prop.StepValue(delta, shiftEnabled);
                                            }
                                        }));
                                    }
                                })),
                            new ActionParameter("WheelParameters", wheelParameters),
                            new ActionParameter("StartAction", new Action(()=> { } )),
                            new ActionParameter("FinishAction", new Action(() =>
                            {
                                // Reads ContextViewModel when the edit finishes, not when the
                                // action was created. It clears the wheel flag on every property
                                // of that row and drops the edited property.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    foreach (var prop in ContextViewModel.Properties.Values)
                                    {
                                        prop.ActiveOnWheels = false;
                                    }

                                    ContextPropertyViewModel = null;
                                }));

                            })),
                            new ActionParameter("SourceProperty", property.ContextElement.Properties.FirstOrDefault()));
                        
                        // Flags exactly the properties assigned to a wheel, compared by reference,
                        // and clears the flag on the rest of the row.
                        foreach (var prop in ContextViewModel.Properties.Values)
                        {
                            prop.ActiveOnWheels = property.WheelAssignments.Any(p => p == prop);
                        }
                    }

                }
            }
            



        }

        /// <summary>
        /// The row of the cell most recently visited by FireEditPropertyEvent; the finish action
        /// uses it to clear wheel flags.
        /// </summary>
        protected EffectGridElementViewModel ContextViewModel { get; set; }

        public static readonly DependencyProperty ContextPropertyViewModelProperty =
            DependencyProperty.Register("ContextPropertyViewModel", typeof(ElementPropertyViewModel), typeof(EffectGridView),
                new UIPropertyMetadata(null));


        /// <summary>
        /// Set when a wheel edit starts and cleared by that edit's finish action.
        /// </summary>
        public ElementPropertyViewModel ContextPropertyViewModel
        {
            get
            {
                return (ElementPropertyViewModel)GetValue(ContextPropertyViewModelProperty);
            }
            set
            {
                SetValue(ContextPropertyViewModelProperty, value);
            }
        }

        public static readonly DependencyProperty CellTemplateSelectorProperty =
            DependencyProperty.Register("CellTemplateSelector", typeof(EffectGridElementPropertyTemplateSelector), typeof(EffectGridView),
                new UIPropertyMetadata(null));

        public EffectGridElementPropertyTemplateSelector CellTemplateSelector
        {
            get
            {
                return (EffectGridElementPropertyTemplateSelector)GetValue(CellTemplateSelectorProperty);
            }
            set
            {
                SetValue(CellTemplateSelectorProperty, value);
            }
        }

        
        VoidHandler FillDelegate;

        /// <summary>
        /// On the UI thread this fills directly. From another thread it blocks on a synchronous
        /// Invoke, then pauses the calling thread for 200 ms.
        /// </summary>
        private void InvokeFill()
        {
            if (this.Dispatcher.CheckAccess())
            {
                Fill();
                return;
            }

            this.Dispatcher.Invoke(FillDelegate, new object[] { });
             System.Threading.Thread.Sleep(200);
        }

        /// <summary>
        /// Elements are filled before columns, because FillColumns only reads ColumnViewModels as
        /// they stand.
        /// </summary>
        protected void Fill()
        {
            FillElements();
            FillColumns();
        }

        protected abstract void FillElements();

        protected List<EffectGridColumnHeaderViewModel> ColumnViewModels { get; set; }

        /// <summary>
        /// Rebuilds the headers with one per representative property, using that property's first
        /// underlying menu property. First throws if a property has none.
        /// </summary>
        protected void FillColumnHeaders(IEnumerable<ElementPropertyViewModel> representativeProperties)
        {
            this.ColumnViewModels.Clear();


            foreach (ElementPropertyViewModel property in representativeProperties)
            {
                EffectGridColumnHeaderViewModel columnHeaderViewModel = new EffectGridColumnHeaderViewModel(property.ContextElement.Properties.First());
                this.ColumnViewModels.Add(columnHeaderViewModel);
            }
        }

        /// <summary>
        /// Nothing is built until Grid is set. Example: headers with ids EffectGroups, Speed, Size
        /// produce columns Speed, Size, EffectGroups, because the groups header is held back and
        /// appended last.
        /// </summary>
        protected virtual void FillColumns()
        {
            if (this.Grid == null)
            {
                return;
            }

            // Clear old Columns
            this.Grid.Columns.Clear();

            EffectGridColumnHeaderViewModel groupsHeaderViewModel = null;
            foreach (EffectGridColumnHeaderViewModel columnHeaderModel in ColumnViewModels)
            {
                if (columnHeaderModel.PropertyId == "EffectGroups")
                {
                    groupsHeaderViewModel = columnHeaderModel;
                    continue;
                }
                AddColumn(columnHeaderModel);
            }

            if (groupsHeaderViewModel != null)
            {
                AddColumn(groupsHeaderViewModel);
            }
        }

        /// <summary>
        /// Requires CellTemplateSelector to be set. Width auto-sizes with a 40-unit minimum.
        /// PropertyId is what FireEditPropertyEvent uses to find a cell's property.
        /// </summary>
        private void AddColumn(EffectGridColumnHeaderViewModel columnHeaderModel)
        {
            EffectGridElementPropertyColumn column = new EffectGridElementPropertyColumn();
            column.CellTemplate = this.CellTemplateSelector.SelectPropertyTemplate(columnHeaderModel.PropertyId);
            this.Grid.Columns.Add(column);
            column.MinWidth = 40;
            column.Width = new DataGridLength(50, DataGridLengthUnitType.Auto);
            column.Header = columnHeaderModel;
            column.PropertyId = columnHeaderModel.PropertyId;
            column.Visibility = Visibility.Visible;
        }

        public static readonly DependencyProperty EffectGroupsProperty =
            DependencyProperty.Register("EffectGroups", typeof(ObservableCollection<EffectGroupViewModel>), typeof(EffectGridView),
                new UIPropertyMetadata(new ObservableCollection<EffectGroupViewModel>()));

        public ObservableCollection<EffectGroupViewModel> EffectGroups
        {
            get
            {
                return (ObservableCollection<EffectGroupViewModel>)GetValue(EffectGroupsProperty);
            }
            set
            {
                SetValue(EffectGroupsProperty, value);
            }
        }

        public void UpdateEffectGroupModels(IEnumerable<int> groupIds)
        {
            // Gives SyncModels a setter that writes each group id into its model's GroupId.
            EffectGroups.SyncModels(groupIds, (groupId, model) => model.GroupId = groupId);
        }

        public static RoutedUICommand ViewEffectGroup = new RoutedUICommand("View Effect Group", "ViewEffectGroup", typeof(EffectGridView));

        private void ViewEffectGroupExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Expects the command parameter to be an EffectGroupViewModel. It fires the event
            // registered in RegisterInterface asynchronously with that group's id.
            if (e != null && e.Parameter != null)
            {
                EffectGroupViewModel vm = e.Parameter as EffectGroupViewModel;
                ContextExecutor.BeginFireEvent("EffectGridControl.ViewEffectGroup", new ActionParameter("groupId", vm.GroupId));
            }
        }

        /// <summary>
        /// Disposes the header models this view created and drops its grid reference.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            foreach (EffectGridColumnHeaderViewModel column in ColumnViewModels)
            {
                column.Dispose();
            }

            Grid = null;
        }
    }

    public abstract class EffectGridElementViewModel : ViewModelBase, IEffectInfoTreeModel
    {
        /// <summary>
        /// Properties, wheel count, groups and executor are set before ComponentInfo, because its
        /// setter rebuilds the properties and that rebuild reads all four. With a non-null
        /// component, SetIndentation runs and the properties are then built again. A null component
        /// leaves Properties empty.
        /// </summary>
        public EffectGridElementViewModel(EffectInfoBase componentInfo, EffectGridElementViewModel parent, int numberOfWheels, ContextExecutor scriptExecutor, IEnumerable<int> groupIds)
        {
            this.Properties = new Dictionary<string, ElementPropertyViewModel>();
            NumberOfWheels = numberOfWheels;
            ContextExecutor = scriptExecutor;
            Parent = parent;
            EffectGroups = groupIds;
            ComponentInfo = componentInfo;
            if (componentInfo != null)
            {
                Name = componentInfo.DisplayName;
                SetIndentation(componentInfo, parent);
                updateEffectElementProperties();
            }
        }

        /// <summary>
        /// Replaced by SetIndentation in subclasses for the component types they handle.
        /// </summary>
        public EffectGridElementViewModel Parent { get; set; }
        private int NumberOfWheels { get; set; }

        private string name = String.Empty;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (this.name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private int indentation;

        public int Indentation
        {
            get
            {
                return indentation;
            }
            set
            {
                if (this.indentation != value)
                {
                    indentation = value;
                    OnPropertyChanged("Indentation");
                }
            }
        }

        protected abstract void SetIndentation(EffectInfoBase componentInfo, EffectGridElementViewModel parent);
        /// <summary>
        /// When non-null, adds a synthetic EffectGroups property holding a list copy of these ids.
        /// </summary>
        IEnumerable<int> EffectGroups;

        public Dictionary<string, ElementPropertyViewModel> Properties { get; private set; }

        /// <summary>
        /// Rebuilds Properties from scratch. Old models are disposed, and visible menu properties
        /// are collected by Id; Dictionary.Add throws on a duplicate Id. Angle becomes a rotate
        /// model, TitanId, FontFamily and FontStyle are skipped, and kinds with no view model are
        /// dropped.
        /// </summary>
        protected virtual void updateEffectElementProperties()
        {
            // Clean up old models
            foreach (ElementPropertyViewModel p in this.Properties.Values)
            {
                p.Dispose();
            }

            this.Properties.Clear();

            Dictionary<string, MenuProperty> elementProperties = new Dictionary<string, MenuProperty>();
            foreach (MenuProperty prop in ((Property.PropertyObject)this.ComponentInfo).GetProperties().Cast<MenuProperty>().Where(p => p.Visible != VisibilityMode.Hidden))
            {
                elementProperties.Add(prop.Id, prop);
            }

            TryBindRotateModel(elementProperties);

            foreach (var pair in elementProperties)
            {
                string id = pair.Key;
                MenuProperty property = pair.Value;

                if (id == "TitanId" || id == "FontFamily" || id == "FontStyle")
                {
                    continue;
                }

                ElementPropertyViewModel propertyModel = ElementPropertyViewModel.GetPropertyViewModel(new ElementPropertyContainer { Property = property, WriteBackAction = CreateWriteBackAction() });

                if (propertyModel == null)
                {
                    continue;
                }

                this.Properties.Add(id, propertyModel);
            }

            if (this.EffectGroups != null)
            {
                ElementPropertyContainer groupProperty = new ElementPropertyContainer();
                // The EffectGroups id is the one FillColumns singles out to place last.
                groupProperty.Property = new MenuProperty<List<int>>(this.EffectGroups.ToList()) { Id = "EffectGroups", DisplayName = "Groups" };
                ElementPropertyViewModel propertyModel = ElementPropertyViewModel.GetPropertyViewModel(groupProperty);

                if (propertyModel != null)
                {
                    this.Properties.Add("EffectGroups", propertyModel);
                }
            }

            List<ElementPropertyViewModel> viewModelList = this.Properties.Values.ToList();
            // Wheels follow the models' own CompareTo order, not dictionary order, and are limited
            // to this row's wheel count.
            viewModelList.Sort((ElementPropertyViewModel a, ElementPropertyViewModel b) => a.CompareTo(b));
            ElementPropertyViewModel.AssignWheels(viewModelList, this.NumberOfWheels);
        }

        private void TryBindRotateModel(Dictionary<string, MenuProperty> elementProperties)
        {
            // Angle is removed from the input so the main loop does not add it again, which would
            // make Properties.Add throw on the duplicate key.
            if (elementProperties.ContainsKey("Angle"))
            {
                ElementPropertyViewModel geometryAngle = new ElementRotatePropertyViewModel(new[] { new ElementPropertyContainer { Property = elementProperties["Angle"], WriteBackAction = CreateWriteBackAction() } });
                this.Properties.Add("Angle", geometryAngle);
                elementProperties.Remove("Angle");
            }
        }

        private Action<Dictionary<string, object>> CreateWriteBackAction()
        {
            // Each property container gets its own write-back action bound to the current
            // ComponentInfo and ContextExecutor, with an empty completion callback.
            return WriteBackEventFactory.CreateWriteBackAction(ComponentInfo, ContextExecutor, () => { });

        }

        /// <summary>
        /// Disposes the property models this row created before the base disposal runs.
        /// </summary>
        protected override void OnDispose()
        {
            foreach (ElementPropertyViewModel p in Properties.Values)
            {
                p.Dispose();
            }
            base.OnDispose();
        }

        /// <summary>
        /// Never returns null: an unknown id yields a new empty model, which callers detect by its
        /// type.
        /// </summary>
        public ElementPropertyViewModel GetProperty(string name)
        {
            ElementPropertyViewModel prop;
            
            if (!Properties.TryGetValue(name, out prop))
            {
                return new ElementPropertyEmptyViewModel();
            }

            return prop;
        }

        private EffectInfoBase componentInfo;

        public EffectInfoBase ComponentInfo
        {
            get
            {
                return componentInfo;
            }
            set
            {
                // Only a change to a non-null component rebuilds the properties. Setting null
                // keeps the existing models.
                if (this.componentInfo != value)
                {
                    this.componentInfo = value;
                    if (this.componentInfo != null)
                    {
                        updateEffectElementProperties();
                    }
                }
            }
        }

        public ContextExecutor ContextExecutor { get; set; }

        #region IEffectInfoTreeModel
        /// <summary>
        /// Exposes the component and the parent row to code that walks the tree through
        /// IEffectInfoTreeModel.
        /// </summary>
        EffectInfoBase IEffectInfoTreeModel.Source
        {
            get { return ComponentInfo; }
        }

        IEffectInfoTreeModel IEffectInfoTreeModel.Parent
        {
            get { return Parent; }
        }
        #endregion
    }
}
