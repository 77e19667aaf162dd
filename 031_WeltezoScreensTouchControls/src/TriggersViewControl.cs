/*
 * Shows trigger mappings and the triggers of the selected mapping, with commands to select,
 * enable, add, copy, delete and rename. A TriggersController, a selected mapping id and a selected
 * trigger arrive as properties. The control rebuilds two observable collections of view models
 * from them, sorts them with the default comparers, reuses models by position and disposes any
 * surplus. Commands and list selections fire named events through ContextExecutor instead of
 * changing selection here; in this class SelectedMappingId and SelectedTrigger are set only from
 * incoming properties. Subscriptions to the controller and the selected mapping are swapped in
 * their setters and released in Dispose.
 */
namespace Weltezo.Screens.Touch.Controls
{
    #region Using Statements

    #region System

    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    #endregion System

    #region External

    #endregion External

    #region Internal

    using Weltezo.Titan.Controllers.Console;
    using Weltezo.Titan.Controllers.Console.Triggers;
    using Weltezo.Acw;
    using Weltezo.Menus;
    using Weltezo.Menus.Providers;
    using Weltezo.Menus.Triggers;
    using Trigger = Weltezo.Menus.Triggers.Trigger;
    using Weltezo.Screens.Layout;
    using Weltezo.Screens.Layout.Wpf;
    using Weltezo.Screens.Touch.Controls.TriggersView;

    #endregion Internal

    #endregion Using Statements

    [LayoutControlAttribute("TriggersView")]
    public class TriggersViewControl : SkinableScreenControl
    {
        #region Private Members

        /// <summary>
        /// Owned by the control; the Provider setter disposes the old instance, and Dispose clears
        /// it that way.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();
        #endregion Private Members

        #region Static Constructors

        /// <summary>
        /// Static constructor
        /// </summary>
        static TriggersViewControl()
        {
            // Commands

            selectCommand = new RoutedUICommand("Select", "SelectCommand", typeof(TriggersViewControl));
            enabledCommand = new RoutedUICommand("Enable", "EnabledCommand", typeof(TriggersViewControl));
            renameCommand = new RoutedUICommand("Rename", "RenameCommand", typeof(TriggersViewControl));

            // The default is null; the constructor gives each instance its own collection, so no
            // collection instance is shared through metadata.
            MappingsProperty = DependencyProperty.Register("Mappings", typeof(System.Collections.ObjectModel.ObservableCollection<MappingViewModel>), typeof(TriggersViewControl), new UIPropertyMetadata(null));
            SelectedMappingNameProperty = DependencyProperty.Register("SelectedMappingName", typeof(string), typeof(TriggersViewControl), new UIPropertyMetadata(string.Empty));
            // False until a mapping is selected, and false for factory mappings.
            SelectedMappingEditableProperty = DependencyProperty.Register("SelectedMappingEditable", typeof(bool), typeof(TriggersViewControl), new UIPropertyMetadata(false));
            MappingSelectedProperty = DependencyProperty.Register("MappingSelected", typeof(bool), typeof(TriggersViewControl), new UIPropertyMetadata(false));
            
            TriggerModelsProperty = DependencyProperty.Register("TriggerModels", typeof(System.Collections.ObjectModel.ObservableCollection<TriggerViewModel>), typeof(TriggersViewControl), new UIPropertyMetadata(null));
            TriggerSelectedProperty = DependencyProperty.Register("TriggerSelected", typeof(bool), typeof(TriggersViewControl), new UIPropertyMetadata(false));
            
            
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TriggersViewControl), new FrameworkPropertyMetadata(typeof(TriggersViewControl)));
        }


        #endregion Static Constructors

        #region Constructor/Destructor

        /// <summary>
        /// The default constructor
        /// </summary>
        public TriggersViewControl()
        {
            // Registers all nine events unconditionally, before the bindings that fire them are
            // added.
            RegisterInterfaces();

            Mappings = new System.Collections.ObjectModel.ObservableCollection<MappingViewModel>();
            TriggerModels = new System.Collections.ObjectModel.ObservableCollection<TriggerViewModel>();
          

            this.CommandBindings.Add(new CommandBinding(TriggersViewControl.SelectCommand, SelectCommandExecuted));
            this.CommandBindings.Add(new CommandBinding(TriggersViewControl.EnabledCommand, EnabledCommandExecuted));
            // The standard New, Delete and Copy commands are reused; their handlers act only when
            // the string parameter is "Mapping" or "Trigger".
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.New, NewCommandExecuted));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, DeleteCommandExecuted));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, CopyCommandExecuted));
            this.CommandBindings.Add(new CommandBinding(TriggersViewControl.RenameCommand, RenameCommandExecuted));



            // Catches SelectionChanged bubbling up from any Selector inside the template;
            // GridSelectionChanged picks out the two named parts.
            AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(GridSelectionChanged));
        }

        #endregion Constructor/Destructor

        #region Providers

        protected ActionProvider Provider
        {
            get { return actionProvider; }

            set
            {
                if (actionProvider != null)
                    actionProvider.Dispose();

                actionProvider = value;
            }
        }

        public void RegisterInterfaces()
        {
            Provider.TryRegisterEvent("Triggers.MappingSelected");
            Provider.TryRegisterEvent("Triggers.MappingEnableToggle");
            Provider.TryRegisterEvent("Triggers.TriggerSelected");
            Provider.TryRegisterEvent("Triggers.AddNew");
            Provider.TryRegisterEvent("Triggers.Delete");
            Provider.TryRegisterEvent("Triggers.Copy");
            Provider.TryRegisterEvent("Triggers.Rename");
            Provider.TryRegisterEvent("Triggers.AddNewTrigger");
            Provider.TryRegisterEvent("Triggers.DeleteTrigger");

        }

        static RoutedUICommand selectCommand;
        public static RoutedUICommand SelectCommand
        {
            get { return selectCommand; }
        }

        static RoutedUICommand enabledCommand;
        public static RoutedUICommand EnabledCommand
        {
            get { return enabledCommand; }
        }

        static RoutedUICommand renameCommand;
        public static RoutedUICommand RenameCommand
        {
            get { return renameCommand; }
        }

        public static readonly DependencyProperty MappingsProperty;
        public System.Collections.ObjectModel.ObservableCollection<MappingViewModel> Mappings
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<MappingViewModel>)GetValue(MappingsProperty); }
            set { SetValue(MappingsProperty, value); }
        }

        private TriggersController controller;
        public TriggersController Controller
        {
            get
            {
                return controller;
            }
            set
            {
                // Unsubscribes the old controller before subscribing the new one, then rebuilds
                // both lists. Setting null empties and disposes every mapping and trigger model.
                if(controller != value)
                {
                    if(controller != null)
                    {
                        controller.MappingsChanged -= controller_MappingsChanged;
                    }
                    controller = value;
                    if(controller != null)
                    {
                        controller.MappingsChanged += controller_MappingsChanged;
                    }
                    UpdateMappings();
                    UpdateTriggers();
                }
            }
        }

        private void controller_MappingsChanged(object sender, EventArgs e)
        {
            // Always posts the rebuild asynchronously, even when raised on the UI thread, because
            // UpdateMappings changes a UI-bound collection.
            this.Dispatcher.BeginInvoke(new VoidHandler(UpdateMappings));
        }

        /// <summary>
        /// Reuses view models by position instead of recreating them. Example: with 5 models and 3
        /// mappings, the first 3 get the new mappings and the last 2 are removed and disposed; with
        /// 2 models and 4 mappings, both are reused and 2 are appended. This sets only the Selected
        /// flags, not SelectedMapping.
        /// </summary>
        private void UpdateMappings()
        {
            int index = 0;
            if(Controller != null)
            {
                // Sorting with the mapping type's default comparer gives a stable display order,
                // so positional reuse matches the same ordering each time.
                var orderedMappings = Controller.GetMappings().OrderBy(m => m, DistributedTriggerMapping.DefaultComparer);
                foreach (var mapping in orderedMappings)
                {
                    MappingViewModel vModel = null;
                    if (index < Mappings.Count)
                    {
                        vModel = Mappings[index];
                    }
                    else
                    {
                        vModel = new MappingViewModel();
                        Mappings.Add(vModel);
                    }
                    vModel.Mapping = mapping;
                    // Selection is matched by TitanId against SelectedMappingId.
                    vModel.Selected = vModel.Mapping.TitanId == SelectedMappingId;
                    index++;
                }
            }
            int currentCount = Mappings.Count;
            // Removes from the end so the kept models keep their indices, and disposes each
            // removed model.
            while (currentCount > (index))
            {
                var itemToRemove = Mappings[Mappings.Count - 1];
                Mappings.RemoveAt(Mappings.Count - 1);
                itemToRemove.Dispose();
                currentCount = Mappings.Count;
            }
        }

        /// <summary>
        /// Starts at -1; because the setter ignores equal values, assigning -1 first does not run
        /// UpdateSelectedMapping.
        /// </summary>
        private int selectedMappingId = -1;
        public int SelectedMappingId
        {
            get { return selectedMappingId; }
            set
            {
                if(selectedMappingId != value)
                {
                    selectedMappingId = value;
                    UpdateSelectedMapping();
                }
            }
        }

        private DistributedTriggerMapping selectedMapping;
        public DistributedTriggerMapping SelectedMapping
        {
            get { return selectedMapping; }
            set
            {
                // Moves the TriggersChanged subscription to the new mapping and sets the three
                // header properties from it.
                if(selectedMapping != value)
                {
                    if(selectedMapping != null)
                    {
                        selectedMapping.TriggersChanged -= selectedMapping_MappingsChanged;
                    }
                    selectedMapping = value;
                    if(selectedMapping != null)
                    {
                        selectedMapping.TriggersChanged += selectedMapping_MappingsChanged;
                        // Example: a factory mapping named "A" gives "Triggers in A (Read-only)"
                        // and is not editable; a non-factory mapping gives "Triggers in A " with a
                        // trailing space.
                        this.SelectedMappingName = string.Format("Triggers in {0} {1}", this.SelectedMapping.Name, selectedMapping.Factory ? "(Read-only)" : string.Empty);
                        this.SelectedMappingEditable = !selectedMapping.Factory;
                        this.MappingSelected = true;
                    }
                    else
                    {
                        this.SelectedMappingName = string.Empty; 
                        this.SelectedMappingEditable=false;
                        this.MappingSelected = false;
                    }
                }
            }
        }

        public static readonly DependencyProperty SelectedMappingNameProperty;
        public string SelectedMappingName
        {
            get { return (string)GetValue(SelectedMappingNameProperty); }
            set { SetValue(SelectedMappingNameProperty, value); }
        }

        public static readonly DependencyProperty SelectedMappingEditableProperty;
        public bool SelectedMappingEditable
        {
            get { return (bool)GetValue(SelectedMappingEditableProperty); }
            set { SetValue(SelectedMappingEditableProperty, value); }
        }

        public static readonly DependencyProperty MappingSelectedProperty;
        public bool MappingSelected
        {
            get { return (bool)GetValue(MappingSelectedProperty); }
            set { SetValue(MappingSelectedProperty, value); }
        }

        private void selectedMapping_MappingsChanged(object sender, EventArgs e)
        {
            // This handler is attached to TriggersChanged. On the UI thread it rebuilds at once;
            // otherwise it posts the rebuild to the dispatcher.
            if(Dispatcher.CheckAccess())
            {
                UpdateTriggers();
            }
            else
            {
                Dispatcher.BeginInvoke(new VoidHandler(UpdateTriggers));
            }
        }
        /// <summary>
        /// Depends on the current Mappings collection, so it reflects only mappings already loaded
        /// by UpdateMappings. If several models match, the last one becomes SelectedMapping; if
        /// none match, SelectedMapping is cleared.
        /// </summary>
        private void UpdateSelectedMapping()
        {
            bool selectionMapped = false;
            foreach(var model in this.Mappings)
            {
                model.Selected = model.Mapping != null && model.Mapping.TitanId == SelectedMappingId;
                if(model.Selected)
                {
                    this.SelectedMapping = model.Mapping;
                    selectionMapped = true;
                }
            }
            if(selectionMapped == false)
            {
                SelectedMapping = null;
            }
            // The trigger list is rebuilt from SelectedMappingId through the controller, not from
            // SelectedMapping.
            UpdateTriggers();
        }


        public void SelectCommandExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            // Any other parameter type is ignored.
            if(args.Parameter is MappingViewModel)
            {
                this.SelectMapping((MappingViewModel)args.Parameter);
            }
        }

        private void SelectMapping(MappingViewModel model)
        {
            // Sends Mapping.Id, while selection matching compares TitanId with SelectedMappingId.
            this.ContextExecutor.FireEvent("Triggers.MappingSelected", new ActionParameter("mappingId", model.Mapping.Id));
        }

        public void EnabledCommandExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            if (args.Parameter is MappingViewModel)
            {
                // Fires the toggle for the mapping in the parameter; the mapping's enabled state
                // is not changed here.
                this.ContextExecutor.FireEvent("Triggers.MappingEnableToggle", new ActionParameter("mappingId", ((MappingViewModel)args.Parameter).Mapping.Id));
            }
        }
        public void NewCommandExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            // "Mapping" fires AddNew and "Trigger" fires AddNewTrigger; any other value, or a
            // non-string, does nothing.
            if (args.Parameter is string && ((string)args.Parameter) == "Mapping")
            {
                this.ContextExecutor.FireEvent("Triggers.AddNew");
            }
            if (args.Parameter is string && ((string)args.Parameter) == "Trigger")
            {
                this.ContextExecutor.FireEvent("Triggers.AddNewTrigger");
            }

        }
        public void CopyCommandExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            // Only mappings can be copied; a "Trigger" parameter is ignored.
            if (args.Parameter is string && ((string)args.Parameter) == "Mapping")
            {
                this.ContextExecutor.FireEvent("Triggers.Copy");
            }

        }
        public void DeleteCommandExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            // "Mapping" fires Delete and "Trigger" fires DeleteTrigger; the events carry no id.
            if (args.Parameter is string && ((string)args.Parameter) == "Mapping")
            {
                this.ContextExecutor.FireEvent("Triggers.Delete");
            }
            if (args.Parameter is string && ((string)args.Parameter) == "Trigger")
            {
                this.ContextExecutor.FireEvent("Triggers.DeleteTrigger");
            }
        }
        public void RenameCommandExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            // Only "Mapping" fires Rename, and the event carries no id.
            if (args.Parameter is string && ((string)args.Parameter) == "Mapping")
            {
                this.ContextExecutor.FireEvent("Triggers.Rename");
            }

        }

        public static readonly DependencyProperty TriggerModelsProperty;
        public System.Collections.ObjectModel.ObservableCollection<TriggerViewModel> TriggerModels
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<TriggerViewModel>)GetValue(TriggerModelsProperty); }
            set { SetValue(TriggerModelsProperty, value); }
        }

        /// <summary>
        /// Uses the same positional reuse as UpdateMappings. With no controller, or no mapping for
        /// SelectedMappingId, index stays 0 and every trigger model is removed and disposed.
        /// Selected flags are set separately by UpdateSelectedTrigger.
        /// </summary>
        private void UpdateTriggers()
        {
            DistributedTriggerMapping mapping = null;
            int index = 0;
            if (Controller != null)
            {
                mapping = Controller.GetMapping(SelectedMappingId);
                if(mapping != null)
                {
                    var orderedTriggers =  mapping.GetTriggers().OrderBy(t => t, Trigger.DefaultComparer);
                    foreach (var trigger in orderedTriggers)
                    {
                        TriggerViewModel vModel = null;
                        if (index < TriggerModels.Count)
                        {
                            vModel = TriggerModels[index];
                        }
                        else
                        {
                            vModel = new TriggerViewModel();
                            TriggerModels.Add(vModel);
                        }
                        vModel.SourceTrigger = trigger;
                        index++;
                    }
                }
            }
            int currentCount = TriggerModels.Count;
            while (currentCount > (index))
            {
                var itemToRemove = TriggerModels[TriggerModels.Count - 1];
                TriggerModels.RemoveAt(TriggerModels.Count - 1);
                itemToRemove.Dispose();
                currentCount = TriggerModels.Count;
            }
        }
        private Trigger selectedTrigger;
        public Trigger SelectedTrigger
        {
            get { return selectedTrigger; }
            set
            {
                // Recomputes the selection flags only when a different trigger is assigned,
                // compared with !=.
                if(selectedTrigger != value)
                {
                    selectedTrigger = value;
                    UpdateSelectedTrigger();
                }
            }
        }

        /// <summary>
        /// Marks each model whose SourceTrigger equals SelectedTrigger. TriggerSelected is true
        /// when at least one matches. With a null SelectedTrigger, nothing is marked unless a
        /// model's SourceTrigger is also null.
        /// </summary>
        protected void UpdateSelectedTrigger()
        {
            bool anySelected = false;
            foreach(var model in this.TriggerModels)
            {
                model.Selected = model.SourceTrigger == SelectedTrigger;
                anySelected |= model.Selected;
            }
            this.TriggerSelected = anySelected;
        }

        public static readonly DependencyProperty TriggerSelectedProperty;
        public bool TriggerSelected
        {
            get { return (bool)GetValue(TriggerSelectedProperty); }
            set { SetValue(TriggerSelectedProperty, value); }
        }

        protected void GridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Selector selector = e.OriginalSource as Selector;

            // Dispatches on the template part name; selections from any other Selector are
            // ignored.
            switch(selector.Name)
            {
                case "PART_TriggersGrid":
                    // Only the first added item is used.
                    if(e.AddedItems.Count>0)
                    {
                        var model = e.AddedItems[0] as TriggerViewModel;
                        if(model != null)
                        {
                            // After the event fires, the grid's cells are cleared, because
                            // re-selecting an already selected row in WPF raises no
                            // SelectionChanged, and clearing lets the same row be tapped again.
                            SelectTrigger(model);
                            ((DataGrid)selector).SelectedCells.Clear();
                        }
                    }                    
                    break;
                case "PART_MappingsList":
                    if(e.AddedItems.Count>0)
                    {
                        var model = e.AddedItems[0] as MappingViewModel;
                        if (model != null)
                        {
                            // The list's own selection is cleared for the same reason; the
                            // highlighted mapping comes from the view models' Selected flags.
                            this.SelectMapping(model);
                            ((ListView)selector).SelectedItem = null;
                        }
                    }
                    break;
            }

         
        }

        private void SelectTrigger(TriggerViewModel model)
        {
            this.ContextExecutor.FireEvent("Triggers.TriggerSelected", new ActionParameter("trigger",model.SourceTrigger));
        }

        /// <summary>
        /// The base handler runs once on the calling thread, and only the property application is
        /// moved to the dispatcher.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            if (this.Properties != null)
            {
                if(Dispatcher.CheckAccess())
                {
                    PropertiesChanged();
                }
                else
                {
                    Dispatcher.BeginInvoke(new VoidHandler(PropertiesChanged));
                }
            }



        }

        private void PropertiesChanged()
        {
            // Properties is checked again because the queued call may run after it has changed.
            if (this.Properties != null)
            {
                ActionParameter prop = null;

                // The controller is applied first, and its setter rebuilds the mappings
                // synchronously. This way the SelectedMappingId below matches against the new
                // list.
                if (this.Properties.TryGetValue("TriggersController", out prop))
                {
                    this.Controller = (TriggersController)prop.Value;
                }
                if (this.Properties.TryGetValue("SelectedMappingId", out prop))
                {
                    // The value must be a boxed int; any other type throws here and
                    // SelectedTrigger is skipped.
                    this.SelectedMappingId = (int)prop.Value;
                }
                if (this.Properties.TryGetValue("SelectedTrigger", out prop))
                {
                    // Applied last so the flags are computed against the trigger models just
                    // rebuilt for the selected mapping.
                    this.SelectedTrigger = (Trigger)prop.Value;
                }
            }
        }

        public override void Dispose()
        {
            // Clearing the controller unsubscribes it and disposes every view model. Clearing
            // SelectedMapping drops its TriggersChanged handler, and clearing Provider disposes
            // the action provider, all before the base dispose.
            this.Controller = null;
            this.SelectedMapping = null;
            this.Provider = null;
            base.Dispose();
        }
        #endregion
    }
}
