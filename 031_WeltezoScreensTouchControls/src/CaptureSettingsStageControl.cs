/*
 * Displays a capture setup's stage objects and turns touch input into view-model changes and named
 * events. Clicks, double-clicks, selection changes and the routed New, Delete and Close commands
 * are applied to the view model, which is also the DataContext. The matching events are then fired
 * through the ContextExecutor. Layout properties supply the objects controller and the wheel
 * count, and switching the view mode away from Stage clears the selection. Numeric property labels
 * are handed to hardware wheels through callbacks that return to the UI thread. The
 * ContextExecutor must be set before any input arrives, because every handler fires through it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Touch.Controls.PixelEffectEditor;
using Weltezo.Titan.Controllers.Console.CaptureVisualiser;
using Weltezo.Titan.Controllers.TextInput;
using Weltezo.Titan.PixelMapper.Info;


namespace Weltezo.Screens.Touch.Controls
{
    [LayoutControl("CaptureSettingsStage")]
    public class CaptureSettingsStageControl : SkinableScreenControl
    {
        /// <summary>
        /// Contstructor
        /// </summary>
        public CaptureSettingsStageControl()
        {
            // Created first because the ContextExecutor setter and every handler dereference
            // ViewModel, and the setter also makes it the DataContext for the template's bindings.
            this.ViewModel = new CaptureStageObjectsControlViewModel();

            // Provider is already usable here because its field initializer runs before the
            // constructor body.
            this.RegisterInterfaces();

            this.AddEventHandlers();

            // These routed commands bubble up from buttons in the template and are routed to the
            // handlers near the end of the class.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.New, this.NewCommandExecuted));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, this.DeleteCommandExecuted));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, this.CloseCommandExecuted));
        }


        /// <summary>
        /// Hook up the event handlers
        /// </summary>
        private void AddEventHandlers()
        {
            // Registered on the control itself, so these receive bubbling events from any child
            // element in the template; events already marked handled by a child do not reach them.
            this.AddHandler(MouseLeftButtonUpEvent, new RoutedEventHandler(this.TreeViewItemClicked));
            this.AddHandler(Button.ClickEvent, new RoutedEventHandler(this.ButtonClicked));
            this.AddHandler(Control.MouseDoubleClickEvent, new RoutedEventHandler(this.MouseDoubleClicked));
            this.AddHandler(ViewModelSelectionArea.SelectionChangedEvent, new ViewModelSelectionChangedEventHandler(this.SelectionChanged));
        }


        /// <summary>
        /// Registers Interfaces
        /// </summary>
        protected void RegisterInterfaces()
        {
            // Registration happens only when a static executor exists; otherwise none of the event
            // names below are registered.
            if (Weltezo.Menus.Providers.ProviderBase.Executor != null)
            {
                // These names match the ones later passed to ContextExecutor.BeginFireEvent.
                this.Provider.TryRegisterEvent("BeginWheelEdit.MenuProperty");
                this.Provider.TryRegisterEvent("BeginEdit.MenuProperty");
                this.Provider.TryRegisterEvent("SelectedStageObjectsChanged");
                this.Provider.TryRegisterEvent("CreateBox");
                this.Provider.TryRegisterEvent("StageObjectPropertiesChanged");
                this.Provider.TryRegisterEvent("DeleteStageObjects");
            }
        }


        /// <summary>
        /// Force the control to update its properties related data.
        /// </summary>
        public void CheckPropertiesChanged()
        {
            this.OnPropertiesChanged();
        }


        /// <summary>
        /// Handle new properties being set for this control.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (this.Properties != null)
            {
                // Property changes may arrive on a non-UI thread; in that case the whole method is
                // queued to the dispatcher and runs again from the start.
                if (this.Dispatcher.CheckAccess())
                {
                    if (this.Properties.ContainsKey("CaptureObjectsController"))
                    {
                        // A direct cast, so a value of another type throws InvalidCastException.
                        this.ViewModel.CaptureObjectsController = (CaptureStageObjectsController)this.Properties["CaptureObjectsController"].Value;
                    }

                    if (this.Properties.ContainsKey("WheelAllocation"))
                    {
                        this.ViewModel.NumberOfWheels = (int)this.Properties["WheelAllocation"].Value;
                    }

                    if (this.Properties.ContainsKey("ViewMode"))
                    {
                        // Any view mode other than Stage drops the current selection so that stale
                        // ids are not kept while the stage is hidden.
                        if ((CaptureSettingsDisplay.CaptureSettingsViewMode)this.Properties["ViewMode"].Value != CaptureSettingsDisplay.CaptureSettingsViewMode.Stage)
                        {
                            this.ClearViewModelSelection();
                            return;
                        }
                    }
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new VoidHandler(this.OnPropertiesChanged));
                }
            }
        }


        /// <summary>
        /// Gets or sets the viewmodel for this control.
        /// </summary>
        public CaptureStageObjectsControlViewModel ViewModel
        {
            get
            {
                return this.viewModel;
            }

            set
            {
                this.viewModel = value;
                // Setting the DataContext here keeps the template's bindings pointed at whichever
                // view model is current.
                this.DataContext = value;
            }
        }


        /// <summary>
        /// Gets or sets the context executor
        /// </summary>
        public override ContextExecutor ContextExecutor
        {
            get => base.ContextExecutor;
            set
            {
                base.ContextExecutor = value;                
                // Forwards the executor to the view model, so ViewModel must already exist when
                // this is set.
                this.ViewModel.ContextExecutor = value;
            }
        }


        /// <summary>
        /// Gets or sets the action provider.
        /// </summary>
        /// <value>The action provider.</value>
        protected ActionProvider Provider
        {
            get => this.actionProvider;
            set
            {
                // Replacing the provider disposes the previous one; Dispose sets null to release
                // the current one.
                if (this.actionProvider != null)
                {
                    this.actionProvider.Dispose();
                }

                this.actionProvider = value;
            }
        }


        /// <summary>
        /// Selected item changed.
        /// </summary>
        protected void TreeViewItemClicked(object sender, RoutedEventArgs e)
        {
            // Mouse-up events from anywhere in the control arrive here, and only elements whose
            // DataContext is a stage object select anything.
            if (e.OriginalSource is FrameworkElement originalSource && originalSource.DataContext is CaptureStageObjectViewModel)
            {
                CaptureStageObjectViewModel selection = (CaptureStageObjectViewModel)originalSource.DataContext;
                this.ViewModel.SelectElement(selection);
                this.RaiseSelectedStageObjectsChanged();
            }
        }


        /// <summary>
        /// Handle button clicks
        /// </summary>
        protected void ButtonClicked(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is ButtonBase clickedButton)
            {
                // Button names come from the control's template.
                switch (clickedButton.Name)
                {
                    case "ColourSelect":
                        {
                            // Anchors the button's context menu to the button and opens it; the
                            // button must have a ContextMenu.
                            clickedButton.ContextMenu.PlacementTarget = clickedButton;
                            clickedButton.ContextMenu.IsOpen = true;
                        }

                        break;
                    case "TextEntry":
                        {
                            if (clickedButton.DataContext is ElementStringPropertyViewModel viewModel)
                            {
                                this.StartTextEdit(viewModel.Property);
                            }
                        }
                        break;
                }

                // Checked outside the switch, so a value label is handled after the switch finds
                // no match.
                if (clickedButton.Name == "ValueLabel")
                {
                    var buttonContent = e.OriginalSource as FrameworkElement;
                    var model = buttonContent.DataContext as ElementPropertyViewModel;

                    if (model != null)
                    {
                        // Assign the data properties to the wheels
                        if ((model is ElementDoublePropertyViewModel) || (model is ElementPropertyIntViewModel))
                        {
                            // Captured by the ToDictionary key selector, so keys run 0, 1, 2… in
                            // assignment order; three assignments give wheels 0, 1 and 2.
                            int index = 0;

                            // Call the action that sets the wheel parameters
                            this.ContextExecutor.BeginFireEvent(
                                "BeginWheelEdit.MenuProperty",
                                new ActionParameter("WheelChangedAction", new Action<double, int, bool, double>((delta, i, shiftEnabled, timeDelta) =>
                                {
                                    // A wheel index past the assignment list is ignored; with two
                                    // assignments, wheel index 2 changes nothing.
                                    if (i < model.WheelAssignments.Count)
                                    {
                                        // Wheel callbacks may come from another thread, so the
                                        // change runs synchronously on the UI thread.
                                        Dispatcher.Invoke(() =>
                                        {
                                            this.ViewModel.AddSelect = false;

                                            var wheelParam = model.WheelAssignments[i];
                                            // A null slot in WheelAssignments is skipped rather
                                            // than throwing.
                                            wheelParam?.IncrementValue(delta, shiftEnabled);
                                        });
                                    }
                                })),
                                new ActionParameter("WheelStepAction", new Action<double, int, bool, double>((delta, i, shiftEnabled, timeDelta) =>
                                {
                                    // Same guard as above, but this callback applies a discrete
                                    // step through StepValue instead of a continuous increment.
                                    if (i < model.WheelAssignments.Count)
                                    {
                                        Dispatcher.Invoke(() =>
                                        {
                                            this.ViewModel.AddSelect = false;

                                            var wheelParam = model.WheelAssignments[i];
                                            wheelParam?.StepValue(delta, shiftEnabled);
                                        });
                                    }
                                })),
                                new ActionParameter("WheelParameters", new WheelViewParameters(this.ViewModel.NumberOfWheels, string.Empty, string.Empty, false, model.WheelAssignments.ToDictionary((k) => index++, (v) => v.ContextElement.Properties[0]))),
                                new ActionParameter("StartAction", new Action(() => {
                                    Dispatcher.Invoke(() =>
                                    {
                                        // Gives the tapped property text focus when the wheel edit
                                        // starts.
                                        model.HasTextFocus = true;
                                    });
                                })),
                                new ActionParameter("FinishAction", new Action(() => {
                                    // On finish, every selected property is cleared, not only the
                                    // one that started the edit.
                                    this.Dispatcher.Invoke(() =>
                                    {
                                        foreach (var prop in this.ViewModel.SelectedElementsProperties)
                                        {
                                            prop.ActiveOnWheels = false;
                                            prop.HasTextFocus = false;
                                        }
                                    });
                                })),
                                new ActionParameter("SourceProperty", model.ContextElement.Properties.FirstOrDefault()));

                            // Update the active state for all the selected items
                            foreach (var prop in this.ViewModel.SelectedElementsProperties)
                            {
                                prop.ActiveOnWheels = model.WheelAssignments.Any((p) => p == prop);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Engages text edit with the wheels
        /// </summary>
        /// <param name="property">The property to edit</param>
        private void StartTextEdit(string property)
        {
            // Picks the first selected property view model bound to the given id; if none matches,
            // no edit is started.
            var targetViewModel = this.ViewModel.SelectedElementsProperties.FirstOrDefault(m => m.BoundPropertyIds.Contains(property));

            if (targetViewModel != null)
            {
                this.ContextExecutor.BeginFireEvent(
                    "BeginEdit.MenuProperty",
                    new ActionParameter("StartAction", new Action(() => {
                        Dispatcher.Invoke(() =>
                        {
                            targetViewModel.HasTextFocus = true;
                        });
                    })),
                    new ActionParameter("FinishAction", new Action(() => {
                        this.Dispatcher.Invoke(() =>
                        {
                            foreach (var prop in this.ViewModel.SelectedElementsProperties)
                            {
                                prop.ActiveOnWheels = false;
                                prop.HasTextFocus = false;
                            }
                        });
                    })),
                    new ActionParameter("SourceProperty", targetViewModel.ContextElement.Properties[0]));
            }
        }


        /// <summary>
        /// On mouse double click.
        /// </summary>
        protected void MouseDoubleClicked(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is FrameworkElement originalSource)
            {
                // Walks up from the clicked element, so double-clicks on a label's inner content
                // still find its button.
                var buttonContent = VisualTreeHelperExtended.FindVisualParent<Button>(originalSource);
                if (buttonContent != null)
                {
                    if (buttonContent.Name == "ValueLabel")
                    {
                        var model = buttonContent.DataContext as ElementPropertyViewModel;
                        // Assumes the label's DataContext is an ElementPropertyViewModel and
                        // restores that property's value through ResetValue.
                        model.ResetValue();
                    }
                }
                else
                {
                    // When no button encloses the click, a tree item's header presenter is looked
                    // for instead.
                    var selectedItem = VisualTreeHelperExtended.FindVisualParent<ContentPresenter>(originalSource);
                    if (selectedItem != null)
                    {
                        if (selectedItem.Name == "PART_Header")
                        {
                            if (selectedItem.DataContext is CaptureStageObjectViewModel stageObject)
                            {
                                this.ViewModel.SelectElement(stageObject);
                                // Double-clicking a header selects only that object and opens the
                                // add pane.
                                this.ViewModel.AddPaneVisible = true;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Handles the common selection changed event
        /// </summary>
        private void SelectionChanged(object sender, ViewModelSelectionEventArgs e)
        {
            // Preview notifications are ignored; only a committed selection updates the view
            // model.
            if (!e.Preview)
            {
                // Items that are not stage object view models become null and are filtered out, so
                // mixed selections keep only stage objects.
                this.ViewModel.SelectElements(e.Selection.Select((i) => i as CaptureStageObjectViewModel).Where((i) => i != null));
                this.RaiseSelectedStageObjectsChanged();
            }
        }

        /// <summary>
        /// Raises the SelectedStageObjectsChanged event
        /// </summary>
        private void RaiseSelectedStageObjectsChanged()
        {
            // Sends the ids of the current selection; an empty selection sends an empty list.
            var selectedIds = this.ViewModel.SelectedItems.Select(model => model.Info.Info.Id).ToList();

            this.ContextExecutor.BeginFireEvent("SelectedStageObjectsChanged", new ActionParameter("selectedIds", selectedIds));
        }


        /// <summary>
        /// Clears selected stage objects
        /// </summary>
        private void ClearViewModelSelection()
        {
            this.ViewModel.AddSelect = false;

            // The event is raised only when something was selected, so clearing an empty selection
            // fires nothing.
            if (this.ViewModel.SelectedItems.Count > 0)
            {
                this.ViewModel.SelectElements(null);
                this.RaiseSelectedStageObjectsChanged();
            }
        }


        public void NewCommandExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            this.ViewModel.AddSelect = false;

            // Only the "PhysicalBox" parameter creates anything; other parameters just reset
            // AddSelect.
            if ((string)args.Parameter == "PhysicalBox")
            {
                this.ContextExecutor.BeginFireEvent("CreateBox");
                this.ViewModel.AddPaneVisible = false;
            }
        }

        public void DeleteCommandExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            // Ids are collected before the selection is cleared, because clearing empties
            // SelectedItems.
            var selectedIds = this.ViewModel.SelectedItems.Select(model => model.Info.Info.Id).ToList();

            this.ContextExecutor.BeginFireEvent("DeleteStageObjects", new ActionParameter("selectedIds", selectedIds));

            // Clearing afterwards also fires SelectedStageObjectsChanged with an empty list.
            this.ClearViewModelSelection();
        }

        public void CloseCommandExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            // Only "CloseAddPane" is marked handled; other Close commands keep bubbling.
            if ((string)args.Parameter == "CloseAddPane")
            {
                this.ViewModel.AddPaneVisible = false;
                args.Handled = true;
            }
        }


        /// <summary>
        /// Dispose any resources used
        /// </summary>
        public override void Dispose()
        {
            // The finally block makes sure base.Dispose runs even if clearing the selection or
            // disposing the view model throws.
            try
            {
                this.ClearViewModelSelection();
                this.ViewModel.Dispose();

                // Assigning null disposes the current provider through the property setter.
                this.Provider = null;
            }
            finally
            {
                base.Dispose();
            }
        }


        static CaptureSettingsStageControl()
        {
            // Points the default style key at this type so the theme's style for this control is
            // applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CaptureSettingsStageControl), new FrameworkPropertyMetadata(typeof(CaptureSettingsStageControl)));
        }

        /// <summary>
        /// Initialized here so the provider exists before the constructor calls RegisterInterfaces.
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();

        private CaptureStageObjectsControlViewModel viewModel;
    }
}
