/*
 * Lists shapes in a DataGrid and turns taps into menu events and shape edits. The host pushes the
 * group controller, the selected shapes, the menu manager and the ShapeEditor through the
 * Properties dictionary, and OnPropertiesChanged applies them on the UI thread. Setting
 * SelectedShapes syncs ShapeViewModelList with the list. In delete mode, a tapped cell is
 * highlighted and all highlighted shape ids are reported. Otherwise the column header decides
 * whether a shape is selected, Absolute is toggled or an edit menu opens. An edit stores the
 * context shape and parameter, loads its value into ContextShapeTextboxValue, and EnterPress
 * writes the edited value back through the editor.
 */
namespace Weltezo.Screens.Touch.Controls.ShapeView
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    using Weltezo.Acw.Titan.Entities;
    using Weltezo.General.ExceptionHandling;
    using Weltezo.General.WpfControlLibrary;
    using Weltezo.Menus;
    using Weltezo.Menus.Providers;
    using Weltezo.Screens.Layout;
    using Weltezo.Screens.Layout.Wpf;
    using Weltezo.Titan.Controllers;
    using Weltezo.Titan.Controllers.Info;
    using Weltezo.Titan.PixelMapper.Info.Shapes;

    [MenuProvider("ShapeView")]
    [LayoutControl("ShapeView")]
    [TemplatePart(Name = "PART_ShapeView", Type = typeof(DataGrid))]
    public class ShapeView : SkinableScreenControl
    {
        private ShapeEditor editor;

        private GroupController groups;

        private List<ShapeStateInfo> selectedShapes;

        /// <summary>
        /// The backing store for the collection the template binds to; the instance constructor
        /// fills it with an empty collection.
        /// </summary>
        public static readonly DependencyProperty ShapeViewModelListProperty = DependencyProperty.Register(
            "ShapeViewModelList",
            typeof(ObservableCollection<ShapeViewModel>),
            typeof(ShapeView),
            new UIPropertyMetadata(null));

        protected Weltezo.Menus.Providers.ActionProvider actionProvider = new ActionProvider();

        static ShapeView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ShapeView), new FrameworkPropertyMetadata(typeof(ShapeView)));
        }

        public ShapeView()
        {
            this.ShapeViewModelList = new ObservableCollection<ShapeViewModel>();

            this.RegisterInterfaces();
            // Both handlers are attached at the control level, so clicks and cell selections
            // routed up from inside the template reach them.
            this.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(this.Button_Click));
            this.AddHandler(DataGridCell.SelectedEvent, new RoutedEventHandler(this.DataGridCell_Selected));
        }

        private void RegisterInterfaces()
        {
            // These names must match the ones built later: RaiseButtonClickEvent forms
            // "ShapeViewControl.{button name}.Click", and the two Fire methods look up the
            // selection events by name.
            this.Provider.TryRegisterEvent("ShapeViewControl.OpenShapeFixtureView.Click");
            this.Provider.TryRegisterEvent("ShapeViewControl.OpenKeyFrameShapeView.Click");
            this.Provider.TryRegisterEvent("ShapeViewControl.ShapeProperty.Click");
            this.Provider.TryRegisterEvent("ShapeViewControl.ShapeSelected");
            this.Provider.TryRegisterEvent("ShapeViewControl.ShapesSelected");

            // The control itself is registered as a provider, which is how the MenuAction on
            // EnterPress is reached.
            this.Provider.RegisterProvider(this);
        }
      



        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();

                // The cast leaves Grid null if the part is missing or is not a DataGrid. Any
                // exception is logged and not rethrown.
                this.Grid = this.Template.FindName("PART_ShapeView", this) as DataGrid;            
            }
            catch (Exception ex)
            {
                ExceptionManager.LogException(ex);
            }
        }


        public ShapeEditor Editor
        {
            get
            {
                return this.editor;
            }

            set
            {
                // Handlers move from the old editor to the new one, so a replaced editor no longer
                // triggers context clearing or highlight resets here.
                if (this.editor != value)
                {
                    if (this.editor != null)
                    {
                        this.editor.ClearContext -= this.editor_ClearContext;
                        this.editor.Shapes.DeleteFlagChanged -= this.Shapes_DeleteFlagChanged;
                    }

                    this.editor = value;
                    if (this.editor != null)
                    {
                        this.editor.Shapes.DeleteFlagChanged += this.Shapes_DeleteFlagChanged;
                        this.editor.ClearContext += this.editor_ClearContext;
                    }
                }
            }
        }

        public GroupController Groups
        {
            get
            {
                return this.groups;
            }
            set
            {
                if (this.groups != value)
                {
                    this.groups = value;

                    // The controller is handed to EffectGroupViewModel through a static call
                    // rather than kept per item.
                    EffectGroupViewModel.SetGroupController(value);
                }
            }
        }


        private void editor_ClearContext(object sender, EventArgs e)
        {
            this.ClearContext();
        }


        private void Shapes_DeleteFlagChanged(object sender, EventArgs e)
        {
            // The flag can change on any thread, so the reset is run on, or queued to, the UI
            // thread.
            if (this.Dispatcher.CheckAccess())
            {
                this.UpdateHighlightState();
            }
            else
            {
                this.Dispatcher.BeginInvoke(new VoidHandler(this.UpdateHighlightState));
            }
        }

        public void UpdateHighlightState()
        {
            // Every highlight is cleared whenever the delete flag changes in either direction, so
            // a new delete pass starts empty.
            foreach (var item in this.ShapeViewModelList)
            {
                item.Highlighted = false;
            }
        }

        public List<ShapeStateInfo> SelectedShapes
        {
            get
            {
                return this.selectedShapes;
            }

            set
            {
                // Only a new list reference triggers a resync; changing the contents of the
                // current list does not.
                if (value != this.selectedShapes)
                {
                    this.selectedShapes = value;
                    this.UpdateShapes();
                }
            }
        }

        private void UpdateShapes()
        {
            if (this.Dispatcher.CheckAccess())
            {
                if (this.ShapeViewModelList != null)
                {
                    // SyncModels matches the view models to the shape list, and UpdateShape
                    // assigns each shape info to its view model.
                    this.ShapeViewModelList.SyncModels(this.SelectedShapes, UpdateShape);
                }
            }
            else
            {
                // Off the UI thread, the call re-queues itself to the dispatcher.
                this.Dispatcher.BeginInvoke(new VoidHandler(UpdateShapes));
            }
        }

        private void UpdateShape(ShapeStateInfo shapeInfo, ShapeViewModel viewModel)
        {
            viewModel.ShapeInfo = shapeInfo;
        }

        public ObservableCollection<ShapeViewModel> ShapeViewModelList
        {
            get { return (ObservableCollection<ShapeViewModel>)this.GetValue(ShapeViewModelListProperty); }
            set { this.SetValue(ShapeViewModelListProperty, value); }
        }

        protected ActionProvider Provider
        {
            get
            {
                return this.actionProvider;
            }
            set
            {
                // The outgoing provider is disposed before it is replaced, so setting null in
                // Dispose also disposes it.
                if (this.actionProvider != null)
                {
                    this.actionProvider.Dispose();
                }

                this.actionProvider = value;
            }
        }

        public MenuManager Menus { get; set; }

        protected override void OnPropertiesChanged()
        {
            if (this.Dispatcher.CheckAccess())
            {
                // Only keys present in the dictionary are applied. Absent ones leave the current
                // value. Each setter runs its own change logic, such as the resync triggered by
                // SelectedShapes.
                if (this.Properties != null)
                {
                    base.OnPropertiesChanged();

                    if (this.Properties.ContainsKey("GroupController"))
                    {
                        this.Groups = this.Properties["GroupController"].Value as GroupController;
                    }

                    if (this.Properties.ContainsKey("SelectedViewShapes"))
                    {
                        this.SelectedShapes = (List<ShapeStateInfo>)this.Properties["SelectedViewShapes"].Value;
                    }

                    if (this.Properties.ContainsKey("MenuManager"))
                    {
                        this.Menus = (MenuManager)this.Properties["MenuManager"].Value;
                    }

                    if (this.Properties.ContainsKey("ShapeEditor"))
                    {
                        this.Editor = (ShapeEditor)this.Properties["ShapeEditor"].Value;
                    }
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new VoidHandler(this.OnPropertiesChanged));
            }
        }

        [MenuAction("EnterPress", "Set Shape Property", false, MenuAPIVisibility.ApplicationInternal)]
        public void EnterPress()
        {
            ActionParameter propertyValue;

            if (this.Properties.TryGetValue("ContextShapeTextboxValue", out propertyValue))
            {
                // The parameter value must hold a boxed float, otherwise this cast throws.
                float value = (float)propertyValue.Value;

                if (this.ContextShapeProperty == ShapeEditor.ShapeParameters.Size)
                {
                    // Size is typed in hundredths, so an entered 50 is sent as 0.5.
                    value = value / 100;
                }

                if (this.ContextShape != null)
                {
                    // Each edit gets a fresh session token and targets the id of the inner
                    // ShapeInformation.
                    Editor.SetShapeValue(this.Editor.Session.CreateToken(), this.ContextShape.ShapeInfo.ShapeInfo.ShapeInformation.Id, value, this.ContextShapeProperty);
                }

                // The grid selection is cleared even when no context shape is set.
                this.Dispatcher.BeginInvoke(new VoidHandler(() => this.Grid.SelectedCells.Clear()));
            }
        }

        protected DataGrid Grid { get; set; }

        protected void RaiseButtonClickEvent(string button, ShapeStateInfo shapeInfo)
        {
            this.ContextExecutor.FireEvent(
                string.Format("ShapeViewControl.{0}.Click", button), 
                new ActionParameter("shapeInfo", shapeInfo),
                new ActionParameter("shapeId", shapeInfo.Id));
        }

        protected void RaiseButtonClickEvent(string button, GroupStateInfo groupInfo)
        {
            this.ContextExecutor.FireEvent(
                string.Format("ShapeViewControl.{0}.Click", button),
                new ActionParameter("groupInfo", groupInfo),
                new ActionParameter("groupId", groupInfo.GroupInfo.Id));
        }

        protected void Button_Click(object sender, RoutedEventArgs e)
        {
            var button = e.OriginalSource as Button;

            if (button != null)
            {
                if (button.DataContext is ShapeViewModel)
                {                 
                    // A button whose data context is a ShapeViewModel named OpenShapeFixtureView
                    // raises "ShapeViewControl.OpenShapeFixtureView.Click", one of the registered
                    // events.
                    this.RaiseButtonClickEvent(button.Name, ((ShapeViewModel)button.DataContext).ShapeInfo);
                }

                if (button.DataContext is EffectGroupViewModel)
                {
                    this.RaiseButtonClickEvent(button.Name, ((EffectGroupViewModel)button.DataContext).GroupInfo);
                }
            }
        }

        protected void DataGridCell_Selected(object sender, RoutedEventArgs e)
        {
            var cell = e.OriginalSource as DataGridCell;
            if (cell != null && cell.DataContext is ShapeViewModel)
            {
                var shape = (ShapeViewModel)cell.DataContext;

                if (shape != null)
                {
                    var iarea = shape.ShapeInfo.EffectEditorShapeInformation as SuperShapeInfo;
                    // Super shapes are identified by the outer ShapeInfo.Id, and all other shapes
                    // by the inner ShapeInformation.Id.
                    int id = iarea != null ? shape.ShapeInfo.Id : shape.ShapeInfo.ShapeInfo.ShapeInformation.Id;
                    // In delete mode the column is ignored: the tapped shape joins the highlighted
                    // set, and the whole set is reported.
                    if (this.Editor.Shapes.DeleteFlag)
                    {
                        shape.Highlighted = true;
                        var shapes = ShapeViewModelList.Where(item =>
                        {
                            if (item != null)
                            {
                                return item.Highlighted;
                            }

                            return false;
                        });
                        this.FireShapesSelectedMenuEvent(shapes);
                        return;
                    }

                    // Column headers must be strings, since the switch dispatches on their exact
                    // text.
                    var columnName = (string)cell.Column.Header;

                    switch (columnName)
                    {
                        case "View Shape":
                        case "Groups":
                            break;
                        case "Name":
                            this.FireShapeSelectedMenuEvent(id);
                            break;
                        case "Absolute":
                            {
                                var genShape = shape.ShapeInfo.EffectEditorShapeInformation as GeneratedShapeInfo;
                                if (genShape != null)
                                {
                                    // Only generated shapes can switch between absolute and
                                    // relative. The editor is told first, then the view model flag
                                    // is flipped to match.
                                    Editor.SetShapeAbsolute(id, !shape.IsAbsolute);
                                    shape.IsAbsolute = !shape.IsAbsolute;
                                }
                                this.Dispatcher.BeginInvoke(new VoidHandler(() => this.Grid.SelectedCells.Clear()));
                            }
                            break;
                        default:
                            // Any other header is treated as an editable shape parameter and is
                            // mapped to the enum by its text.
                            this.LaunchEditMenu(columnName, cell, shape);
                            break;
                    }
                }
            }
        }

        private void LaunchEditMenu(string header, DataGridCell cell, ShapeViewModel model)
        {
            this.ContextShape = model;
            this.ContextShapeProperty = ShapeEditor.StringToShapeParametersEnum(header);

            // The event is fired before the value is loaded, so the textbox value may be filled
            // after the menu opens.
            this.ContextExecutor.BeginFireEvent(
                "ShapeViewControl.ShapeProperty.Click", 
                new ActionParameter("contextShapeProperty", this.ContextShapeProperty));

            this.LoadContextValue();
        }

        private void FireShapesSelectedMenuEvent(IEnumerable<ShapeViewModel> shapes)
        {
            // Select and Where are deferred, so the ids are taken from the highlight flags when
            // the receiver enumerates the sequence, not here.
            var shapeIds = shapes.Select(shape => shape.ShapeInfo.Id);

            this.ContextExecutor.BeginFireEvent(
                this.Provider.GetProvidedEventByName("ShapeViewControl.ShapesSelected"),
                new ActionParameter("Shapes", shapeIds));
            // Clearing is queued so that it runs after the current selection has been handled. A
            // later tap on the same cell then raises Selected again.
            this.Dispatcher.BeginInvoke(new VoidHandler(this.Grid.SelectedCells.Clear));
        }

        private void FireShapeSelectedMenuEvent(int shapeId)
        {
            this.ContextExecutor.BeginFireEvent(
                this.Provider.GetProvidedEventByName("ShapeViewControl.ShapeSelected"),
                new ActionParameter("ShapeId", shapeId));
            this.Dispatcher.BeginInvoke(new VoidHandler(this.Grid.SelectedCells.Clear));
        }
        
        private ShapeViewModel ContextShape { get; set; }

        private ShapeEditor.ShapeParameters ContextShapeProperty { get; set; }

        public void ClearContext()
        {
            // Nothing happens unless an edit context exists, so repeated ClearContext events are
            // harmless.
            if (this.ContextShape != null)
            {
                this.ContextShape = null;
                this.ContextShapeProperty = ShapeEditor.ShapeParameters.None;   
                this.Dispatcher.BeginInvoke(new VoidHandler(() => this.Grid.SelectedCells.Clear()));
            }
        }

        private void LoadContextValue()
        {
            // The value is loaded only on the UI thread and only if the host supplied the
            // ContextShapeTextboxValue property.
            if (this.Dispatcher.CheckAccess() && this.Properties != null && this.Properties.ContainsKey("ContextShapeTextboxValue"))
            {
                var value = this.ContextShapePropertyValue;

                if (value != null)
                {
                    // The value is rounded to one decimal, so 12.345 is shown as 12.3.
                    value = (float)Math.Round(value.Value, 1);
                    this.Properties["ContextShapeTextboxValue"].SetValue(value, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.System, false);
                }
            }
        }

        private float? ContextShapePropertyValue
        {
            get
            {
                // This requires ContextShape to be set. Parameters not listed return null, and no
                // value is loaded for them.
                switch (this.ContextShapeProperty)
                {
                    case ShapeEditor.ShapeParameters.Size:
                        return this.ContextShape.Size;
                    case ShapeEditor.ShapeParameters.Speed:
                        return this.ContextShape.Speed;
                    case ShapeEditor.ShapeParameters.Tempo:
                        return this.ContextShape.Tempo;
                    case ShapeEditor.ShapeParameters.Phase:
                        return this.ContextShape.FixturePhase;
                    case ShapeEditor.ShapeParameters.Spread:
                        return this.ContextShape.Spread;
                    case ShapeEditor.ShapeParameters.PhaseOffset:
                        return this.ContextShape.PhaseOffset;
                    case ShapeEditor.ShapeParameters.BeatCount:
                        return (float)this.ContextShape.BeatCount.Count;
                    case ShapeEditor.ShapeParameters.Cycles:
                        // Cycles is converted through its string form, so its ToString must
                        // produce text that parses as a float.
                        return float.Parse(this.ContextShape.Cycles.ToString());
                }

                return null;
            }
        }

        public override void Dispose()
        {
            // The finally block makes base.Dispose run even if any of this cleanup throws. Setting
            // Editor and Provider to null detaches the editor events and disposes the provider.
            try
            {
                this.SelectedShapes = null;
                this.Menus = null;
                this.Provider = null;
                this.Editor = null;
                
                this.ShapeViewModelList.DisposeAndClear();
                this.ShapeViewModelList = null;
            }
            finally
            {
                base.Dispose();
            }
        }
    }
}
