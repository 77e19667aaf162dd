/*
 * Shows and edits the per-fixture shape parameters of one selected shape in a templated DataGrid,
 * one ShapeFixtureViewModel per fixture. OnPropertiesChanged pulls the fixture and shape
 * controllers, the ShapeEditor, the menu manager and the selected shape out of the Properties
 * dictionary on the UI thread. The shape's Updated event and the controller's ShapeFixtureUpdated
 * event keep the view-model list in sync. Mouse handlers turn row-header taps and drags,
 * column-header taps and cell clicks into a shared selection (selectedFixtures) plus a context
 * fixture and property, and raise events through the action provider. Menu actions such as
 * EnterPress then send new values for the selected fixtures to the ShapeEditor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Weltezo.Acw.Titan;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;

namespace Weltezo.Screens.Touch.Controls.ShapeView {
    /// <summary>
    /// The template must contain a DataGrid named PART_ShapeFixtureView. OnApplyTemplate stores it
    /// in Grid, and the mouse handlers and the deferred cell clears all work on that grid.
    /// </summary>
    [MenuProvider("ShapeFixtureView")]
    [LayoutControl("ShapeFixtureView")]
	[TemplatePart(Name = "PART_ShapeFixtureView", Type = typeof(DataGrid))]
	public class ShapeFixtureView : SkinableScreenControl {
        /// <summary>
        /// Points the default style key at this type, so WPF applies the theme style keyed by
        /// ShapeFixtureView instead of the base control's style.
        /// </summary>
        static ShapeFixtureView() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ShapeFixtureView), new FrameworkPropertyMetadata(typeof(ShapeFixtureView)));
        }

        /// <summary>
        /// Matches propertyUpdate's signature, so a call from a worker thread can be queued on the
        /// dispatcher with its argument.
        /// </summary>
        private delegate void ShapeFixturePropertyUpdate(IEnumerable<ShapeFixtureInformation> value);

        /// <summary>
        /// The default value is null; the constructor gives each instance its own collection, so
        /// instances never share one list through the metadata default.
        /// </summary>
        public static readonly DependencyProperty ShapeFixtureViewModelListProperty =
            DependencyProperty.Register("ShapeFixtureViewModelList", typeof(System.Collections.ObjectModel.ObservableCollection<ShapeFixtureViewModel>), typeof(ShapeFixtureView),
                                new UIPropertyMetadata(null));

        /// <summary>
        /// Row index of the header where the current press began; -1 means no header press has
        /// happened yet. The range branch of the mouse-up handler can overwrite it with the lower
        /// end of the range.
        /// </summary>
        private int selectionRowStartIndex = -1;
        private ShapeEditor editor;
        /// <summary>
        /// The last row header the pointer passed while dragging. The mouse-up handler uses it when
        /// the button is released away from any header, then resets it to null.
        /// </summary>
        private DataGridRowHeader selectionRowEndHeader;
        protected ActionProvider actionProvider = new ActionProvider();
        protected FixtureController fixtureController;
        protected ShapeController shapeController;
        private ShapeStateInfo shapeInfo;
        /// <summary>
        /// Fixture ids that the menu actions apply to. It is also published as the
        /// Shapes.CurrentlySelectedShapeFixtures property.
        /// </summary>
        private List<int> selectedFixtures;

		public ShapeFixtureView() {
			ShapeFixtureViewModelList = new System.Collections.ObjectModel.ObservableCollection<ShapeFixtureViewModel>();
            selectedFixtures = new List<int>();

            RegisterInterfaces();
		}

        /// <summary>
        /// Registers every event name that the handlers below later fire through
        /// ContextExecutor.FireEvent, then registers this control with its own provider.
        /// </summary>
        private void RegisterInterfaces() {
            this.Provider.TryRegisterEvent("ShapeFixtureViewControl.ShapeProperty.Click");
            this.Provider.TryRegisterEvent("ShapeFixtureViewControl.ShapeFixtureHeader.Click");
            this.Provider.TryRegisterEvent("ShapeFixtureViewControl.DeSelectFixtures");
            this.Provider.TryRegisterEvent("ShapeFixtureViewControl.SelectShapeFixtures");
            this.Provider.TryRegisterEvent("ShapeFixtureViewControl.SetHandleDescription");
			Provider.TryRegisterEvent("ShapeFixtureViewControl.UpdateShapeFixtureOff");
            this.Provider.RegisterProvider(this);
        }


		/// <summary>
		/// Exceptions are logged, not rethrown. If the template has no matching DataGrid, the
		/// as-cast leaves Grid null.
		/// </summary>
		public override void OnApplyTemplate() {
            try {
                base.OnApplyTemplate();
                this.Grid = Template.FindName("PART_ShapeFixtureView", this) as DataGrid;
            }
            catch (Exception ex) {
                ExceptionManager.LogException(ex, TraceEventType.Error);
            }
		}

        protected DataGrid Grid { get; set; }

        /// <summary>
        /// Moves the ClearContext subscription from the old editor to the new one, so only the
        /// current editor can reset this view's context. Assigning the same editor again changes
        /// nothing, so the handler is never attached twice.
        /// </summary>
        public ShapeEditor Editor {
            get { return editor; }
            set {
                if (editor != value) {
                    if (editor != null) {
                        editor.ClearContext -= editor_ClearContext;
                    }
                    editor = value;
                    if (editor != null) {
                        editor.ClearContext += editor_ClearContext;
                    }
                }
            }
        }

        private void editor_ClearContext(object sender, EventArgs e) {
            this.ClearContext();
        }

        private void shapeInfo_Updated(object sender, EventArgs e) {
            this.UpdateShapeFixtures();
        }

        /// <summary>
        /// Updates only view models already in the list, matched by FixtureId. Infos for fixtures
        /// not listed are ignored, and no rows are added or removed here. A call from another
        /// thread is requeued on the dispatcher with the same sequence.
        /// </summary>
        private void propertyUpdate(IEnumerable<ShapeFixtureInformation> shapeFixturesInfo) {
            if (Dispatcher.CheckAccess()) {
                foreach (var shapeFixtureInfo in shapeFixturesInfo) {
                    ShapeFixtureViewModel shapeModel = ShapeFixtureViewModelList.FirstOrDefault(model => model.ShapeFixtureInfo.FixtureId == shapeFixtureInfo.FixtureId);
                    if (shapeModel!=null) {
                        UpdateFixture(shapeFixtureInfo, shapeModel);
                    }
                }
            }
            else {
                this.Dispatcher.BeginInvoke(new ShapeFixturePropertyUpdate(propertyUpdate), shapeFixturesInfo);
            }
        }

        /// <summary>
        /// Rebuilds the list for the current shape's id. When there is no shape, or it has no
        /// ShapeInformation, an empty sequence is handed to SyncModels. Calls from other threads
        /// are requeued on the dispatcher.
        /// </summary>
        private void UpdateShapeFixtures() {
            if (this.Dispatcher.CheckAccess()) {
                if (this.ShapeFixtureViewModelList != null) {

                    IEnumerable<ShapeFixtureInformation> shapes = Enumerable.Empty<ShapeFixtureInformation>();
                    if (ShapeInfo != null) {
                        var shapeInfo = ShapeInfo.ShapeInfo;
                        if (shapeInfo != null && shapeInfo.ShapeInformation != null) {
                            shapes = Shapes.GetShapeFixturesInformation(shapeInfo.ShapeInformation.Id);
                        }
                    }

                    this.ShapeFixtureViewModelList.SyncModels(
                        shapes, UpdateFixture);
                }

            }
            else {
                Dispatcher.BeginInvoke(new VoidHandler(UpdateShapeFixtures));
            }
        }

        /// <summary>
        /// Compares by reference. A new info object makes the view model fetch the fixture handle
        /// again and take the new info. The same object only gets an Update call, which is the
        /// cheaper refresh.
        /// </summary>
        private void UpdateFixture(ShapeFixtureInformation fixture, ShapeFixtureViewModel viewModel) {
            if (viewModel.ShapeFixtureInfo != fixture) {
                var handle = this.Fixtures.GetFixtureHandle(fixture.FixtureId);
                viewModel.Handle = handle;
                viewModel.ShapeFixtureInfo = fixture;
            }
            else {
                viewModel.Update();
            }
        }

        /// <summary>
        /// Walks up the visual tree from the pressed element and stops at the first row header or
        /// column header, or at the DataGrid itself. A row-header press records the start row for a
        /// drag or tap and marks the event handled. A column-header press selects that column's
        /// cell in every row.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e) {
            DependencyObject source = e.OriginalSource as DependencyObject;
			DataGridRowHeader selectedRowHeader = null;
			DataGridColumnHeader selectedColumnHeader = null;

            // Removes the drag highlight left by any earlier gesture before the new press is
            // looked at.
            ClearPreviewSelection();
            while (source != null && !(source is DataGrid)) {
                if (source is DataGridRowHeader) {
                    selectedRowHeader = (DataGridRowHeader)source;
                    break;
                }
                else if (source is DataGridColumnHeader) {
                    selectedColumnHeader = (DataGridColumnHeader)source;
                    break;
                }
                source = VisualTreeHelper.GetParent(source);
            }
			if (selectedRowHeader != null) {
				DataGridRow dataGridRow = selectedRowHeader.TemplatedParent as DataGridRow;
				// get the Parent
				selectionRowStartIndex = dataGridRow.GetIndex();
				e.Handled = true;
			}
			if (selectedColumnHeader != null) {
                DataGridColumn selectedDataGridColumn = selectedColumnHeader.Column;
                Grid.SelectedCells.Clear();
                foreach (object item in Grid.Items) {
                    Grid.SelectedCells.Add(new DataGridCellInfo(item, selectedDataGridColumn));
                }
            }

            base.OnPreviewMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Highlights rows only while a header press is recorded, Shapes.DeleteFlag is set and the
        /// left button is down. The range runs from the start row to the row whose header is under
        /// the pointer, and that header is remembered for the mouse-up.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e) {
            if (selectionRowStartIndex > -1 && Shapes.DeleteFlag) {
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed &&
                    e.OriginalSource is UIElement) {
                    DataGridRowHeader superRow = ((e.OriginalSource as UIElement).FindVisualParent<DataGridRowHeader>());
                    // get the Parent
                    if (superRow != null) {
                        DataGridRow dataGridRow = superRow.TemplatedParent as DataGridRow;
                        if (dataGridRow != null) {
                                selectionRowEndHeader = superRow;
                                PreviewSelect(selectionRowStartIndex, dataGridRow.GetIndex());
                        }
                    }
                }
            }
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Handles two cases. The header case needs Shapes.DeleteFlag and a release on a header, or
        /// a drag header; it selects by row. The cell case needs DeleteFlag cleared and Grid cells
        /// selected; it selects by cell. The drag highlight is always cleared first, and the drag
        /// header is always cleared last.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e) {
            base.OnPreviewMouseLeftButtonUp(e);
            ClearPreviewSelection();

            if (e.OriginalSource is UIElement) {
                var clickedHeader = ((UIElement)e.OriginalSource).FindVisualParent<DataGridRowHeader>();

                if (clickedHeader != null || selectionRowEndHeader != null) {
                    if (Shapes.DeleteFlag) {
                        // A drag released outside the headers ends on the last header the pointer
                        // passed.
                        if (clickedHeader == null) {
                            clickedHeader = selectionRowEndHeader;
                        }

                        // Becomes true only when the tapped row's fixture was already the only
                        // selected one. It is sent as the doubleTap parameter of the header click
                        // event.
                        bool personallity = false;

                        DataGridRow dataGridRow = clickedHeader.TemplatedParent as DataGridRow;
                        if (selectionRowStartIndex > -1 && dataGridRow != null) {
                            // A press and release on the same row is a tap. An unselected fixture,
                            // or one of several selected, clears everything and becomes the sole
                            // selection. Example: with {4, 7} selected, tapping 7 leaves {7} and
                            // doubleTap false; tapping 7 again leaves {7} and doubleTap true.
                            if (dataGridRow.GetIndex() == selectionRowStartIndex) {
                                this.ContextShapeFixture = this.ShapeFixtureViewModelList[dataGridRow.GetIndex()];
                                this.ContextShapeProperty = ShapeEditor.ShapeParameters.None;

                                if (!this.SelectedFixtures.Contains(this.ContextShapeFixture.ShapeFixtureInfo.FixtureId)) {
                                    this.RaiseDeSelectAllEvent();

                                } else if(this.SelectedFixtures.Count > 1) {
                                    this.RaiseDeSelectAllEvent();
                                } else {
                                    personallity = true;
                                }

                                if (!this.SelectedFixtures.Contains(this.ContextShapeFixture.ShapeFixtureInfo.FixtureId)) {
                                    this.SelectedFixtures.Add(this.ContextShapeFixture.ShapeFixtureInfo.FixtureId);
                                }
                            }
                            else {
                                // A drag over several rows toggles each row in the inclusive
                                // range, whichever way the drag went. Example: drag from row 4 up
                                // to row 2 while only row 3's fixture is selected. Rows 2 and 4
                                // are added, and row 3 is removed and reported in
                                // DeSelectFixtures.
                                int rowEnd = dataGridRow.GetIndex();
                                if (rowEnd < selectionRowStartIndex) {
                                    int tmp = rowEnd;
                                    rowEnd = selectionRowStartIndex;
                                    selectionRowStartIndex = tmp;
                                }
                                var DeselectShapeFixtureIds = new List<int>();
                                for (int rowindex = selectionRowStartIndex; rowindex <= rowEnd; rowindex++) {
                                    this.ContextShapeFixture = this.ShapeFixtureViewModelList[rowindex];
                                    this.ContextShapeProperty = ShapeEditor.ShapeParameters.None;
                                    if (!this.SelectedFixtures.Contains(this.ContextShapeFixture.ShapeFixtureInfo.FixtureId)) {
                                        this.SelectedFixtures.Add(this.ContextShapeFixture.ShapeFixtureInfo.FixtureId);
                                    } else {
                                        this.SelectedFixtures.Remove(this.ContextShapeFixture.ShapeFixtureInfo.FixtureId);
                                        DeselectShapeFixtureIds.Add(this.ContextShapeFixture.ShapeFixtureInfo.FixtureId);
                                    }
                                }
                                if (DeselectShapeFixtureIds.Count > 0) {
                                    ActionParameter fixtureIds1 = new ActionParameter("FixtureIds", DeselectShapeFixtureIds);
                                    ContextExecutor.FireEvent("ShapeFixtureViewControl.DeSelectFixtures", fixtureIds1);
                                }
                            }
                            // Publishes the shape id and the selection list itself, not a copy,
                            // for other controls.
                            Provider.SetProperty("Shapes.CurrentShapeId", ShapeInfo.ShapeInfo.ShapeInformation.Id);
                            Provider.SetProperty("Shapes.CurrentlySelectedShapeFixtures", SelectedFixtures);
                            
                            // The description is the handle's own text for a single fixture, or a
                            // fixed group label for more than one. Both it and the selection event
                            // are skipped when nothing is selected.
                            if (SelectedFixtures.Count > 0) {
                                RaiseSelectionEvent();

                                ActionParameter description;
                                if(SelectedFixtures.Count == 1) {
                                    description = new ActionParameter("Info",this.Fixtures.GetFixtureHandle(SelectedFixtures[0]).Description.ToString());
                                } else { 
                                    description = new ActionParameter("Info","Group of Handles");
                                }
                                ContextExecutor.FireEvent("ShapeFixtureViewControl.SetHandleDescription", description);
                            }

                            // The header click event fires for every header gesture, even when the
                            // toggles left the selection empty.
                            ActionParameter doubleTap = new ActionParameter("doubleTap", personallity);
                            ContextExecutor.FireEvent("ShapeFixtureViewControl.ShapeFixtureHeader.Click",doubleTap);
                        }
                    }
                }
                else if (Grid.SelectedCells.Count > 0 && !Shapes.DeleteFlag) {
                    this.SelectedFixtures.Clear();
                    foreach (var item in Grid.SelectedCells) {
                        // Only parameter columns count; the view, name, blank and number columns
                        // are skipped by header text. For each remaining cell the context moves to
                        // that cell, so the last counted cell decides the context fixture and
                        // property.
                        if (((string)item.Column.Header) != "View Shape Fixtures" &&   //Dont do this for the View column
                            ((string)item.Column.Header) != "Fixture Name" &&
                            ((string)item.Column.Header) != "" &&
                            ((string)item.Column.Header) != "Number") { // and dont do this for the fixture column
                            
                            this.ContextShapeFixture = (ShapeFixtureViewModel)item.Item;
                            this.ContextShapeProperty = ShapeEditor.StringToShapeParametersEnum((string)item.Column.Header);
                            if (!this.SelectedFixtures.Contains(this.ContextShapeFixture.ShapeFixtureInfo.FixtureId)) {
                                this.SelectedFixtures.Add(this.ContextShapeFixture.ShapeFixtureInfo.FixtureId);
                            }
                            // Loads the context value into the textbox property before the click
                            // and off-value events fire for this cell.
                            LoadContextValue();

                            ContextExecutor.FireEvent("ShapeFixtureViewControl.ShapeProperty.Click");
							ContextExecutor.FireEvent("ShapeFixtureViewControl.UpdateShapeFixtureOff", new ActionParameter("OffValue", ContextShapeFixture.Off));
                        }
                    }
                }
            }
            selectionRowEndHeader = null;
        }

        /// <summary>
        /// The deselect event carries the id of every fixture in the list, not just the selected
        /// ones. The local selection is emptied before the event fires.
        /// </summary>
        private void RaiseDeSelectAllEvent() {
            var fixtureIds = ShapeFixtureViewModelList.Select(p => p.ShapeFixtureInfo.FixtureId);
            var fixtureIds1 = new ActionParameter("FixtureIds", fixtureIds);
            SelectedFixtures.Clear();
            ContextExecutor.FireEvent("ShapeFixtureViewControl.DeSelectFixtures", fixtureIds1);
        }

        /// <summary>
        /// Fires with the ids currently in SelectedFixtures. It is called only when at least one id
        /// is present.
        /// </summary>
        private void RaiseSelectionEvent() {
            var fixtureIds = SelectedFixtures.Select(p => p);
            var fixtureIds1 = new ActionParameter("FixtureIds", fixtureIds);
            ContextExecutor.FireEvent("ShapeFixtureViewControl.SelectShapeFixtures", fixtureIds1);
        }

        /// <summary>
        /// Accepts the ends in either order and highlights the inclusive range. Example:
        /// PreviewSelect(5, 2) highlights rows 2 to 5 after clearing every other highlight.
        /// </summary>
        private void PreviewSelect(int start, int end) {
            if (end < start) {
                var tmp = end;
                end = start;
                start = tmp;
            }
            ClearPreviewSelection();
            for (int i = start; i <= end; i++) {
                ShapeFixtureViewModelList[i].Selected = true;
            }
        }

        /// <summary>
        /// Resets the visual highlight flag on every row. It does not touch SelectedFixtures.
        /// </summary>
        private void ClearPreviewSelection() {
            foreach (ShapeFixtureViewModel p in ShapeFixtureViewModelList) {
                p.Selected = false;
            }
        }

        private List<int> SelectedFixtures {
            get
            {
                return this.selectedFixtures;
            }
        }

        [MenuAction("SetShapeFixturesGlobal", "Set Shape Parameters To Global", false, MenuAPIVisibility.All)]
        public void SetShapeFixtureGlobal() {
            // Uses the shape id of the context fixture for all selected fixtures. After a header
            // tap the property is ShapeParameters.None.
            if (this.ContextShapeFixture != null && this.ContextShapeFixture.ShapeFixtureInfo != null) {
                // Does nothing without a context fixture and its info. A new session token is
                // created for each call.
                this.Editor.ResetShapeFixturesValue(this.Editor.Session.CreateToken(), this.ContextShapeFixture.ShapeFixtureInfo.ShapeId, this.ContextShapeProperty, this.SelectedFixtures);
            }
        }

        [MenuAction("SetShapeFixturesOnOff", "Shape Fixture On/Off", false, MenuAPIVisibility.All)]
        public void SetShapeFixtureOnOff() {
            // Sends the context fixture's shape id and the whole selection to the editor,
            // whichever column was clicked.
            if (this.ContextShapeFixture != null && this.ContextShapeFixture.ShapeFixtureInfo != null) {
                this.Editor.SetShapeFixturesOnOff(this.Editor.Session.CreateToken(), this.ContextShapeFixture.ShapeFixtureInfo.ShapeId, this.SelectedFixtures);
            }
        }


        /// <summary>
        /// Reads the textbox property and converts it to the editor's units. A null or non-numeric
        /// entry does nothing. Size is divided by 100, so 50 becomes 0.5. Speed becomes 60 divided
        /// by the value, so 120 becomes 0.5, and 0 stays 0 instead of dividing by zero. Other
        /// parameters are sent as entered.
        /// </summary>
        [MenuAction("EnterPress", "Set Shape Value", false, MenuAPIVisibility.All)]
        public void EnterPress() {
            ActionParameter value;
            if (this.ContextShapeFixture != null && this.Properties.TryGetValue("ContextShapeTextboxValue", out value)) {
                double val;
                if (value.Value == null || !double.TryParse(value.Value.ToString(), out val)) {
                    return;
                }
                if (ContextShapeProperty == ShapeEditor.ShapeParameters.Size) {
                    val = val / 100;
                } else if (ContextShapeProperty == ShapeEditor.ShapeParameters.Speed) {
                    val = val != 0 ? 60 / val : 0;
                }

                this.Editor.SetShapeFixturesValue(this.Editor.Session.CreateToken(), this.ContextShapeFixture.ShapeFixtureInfo.ShapeId, val, this.ContextShapeProperty, this.SelectedFixtures);
                // After sending, the selection is emptied, and the grid's cell selection is
                // cleared in a later dispatcher pass.
                this.SelectedFixtures.Clear();
                base.Dispatcher.BeginInvoke((VoidHandler)(() => { this.Grid.SelectedCells.Clear(); }));
            }
        }

        /// <summary>
        /// Runs only when a context fixture is set. It resets the context and selection, and the
        /// grid's cell clear is queued on the dispatcher.
        /// </summary>
        public void ClearContext() {
            if (this.ContextShapeFixture != null) {
                this.ContextShapeFixture = null;
                this.ContextShapeProperty = ShapeEditor.ShapeParameters.None;
                this.SelectedFixtures.Clear();
                base.Dispatcher.BeginInvoke((VoidHandler)(() => { this.Grid.SelectedCells.Clear(); }));
            }
        }

        /// <summary>
        /// Works only on the UI thread and only when the textbox property exists; a call from
        /// another thread is dropped, not requeued. The value is rounded to one decimal, so 12.345
        /// becomes 12.3. A null value leaves the textbox unchanged.
        /// </summary>
        private void LoadContextValue() {
            if (this.Dispatcher.CheckAccess()) {
                if (this.Properties != null && this.Properties.ContainsKey("ContextShapeTextboxValue")) {
                    float? d = ContextShapePropertyValue;
                    if (d.HasValue) {
                        d = (float)Math.Round(d.Value, 1);
                        this.Properties["ContextShapeTextboxValue"].SetValue(d, Weltezo.Menus.Property.MenuPropertyAuthorCredentials.System, false);
                    }
                }
            }
        }

        /// <summary>
        /// Null for None or unlisted properties, and null compares unequal to -1, so it is
        /// returned as is. A -1 marks mixed per-fixture values, which fall back to shape-wide
        /// values in display form.
        /// </summary>
        private float? ContextShapePropertyValue {
            get {
                float? value = null;

                // Reads the clicked parameter from the context fixture. Any other parameter leaves
                // value null.
                switch (ContextShapeProperty) {
                    case ShapeEditor.ShapeParameters.Size:
                        value = ContextShapeFixture.Size;
                        break;
                    case ShapeEditor.ShapeParameters.Speed:
                        value = ContextShapeFixture.Speed;
                        break;
                    case ShapeEditor.ShapeParameters.Tempo:
                        value = ContextShapeFixture.Tempo;
                        break;
                    case ShapeEditor.ShapeParameters.Phase:
                        value = ContextShapeFixture.FixturePhase;
                        break;
                    case ShapeEditor.ShapeParameters.Spread:
                        value = ContextShapeFixture.Spread;
                        break;
                    case ShapeEditor.ShapeParameters.PhaseOffset:
                        value = ContextShapeFixture.PhaseOffset;
                        break;
                }

                if (value == -1) {
                    // Some of the values were mixed. Set them to either 0 or whatever the first one was
                    if (ShapeInfo != null && ShapeInfo.EffectEditorShapeInformation is SuperShapeInfo) {
                        SuperShapeInfo info = (SuperShapeInfo)ShapeInfo.EffectEditorShapeInformation;

                        switch (ContextShapeProperty) {
                            case ShapeEditor.ShapeParameters.Size:
                                value = 0;
                                break;
                            case ShapeEditor.ShapeParameters.Speed:
                                value = (float)info.Speed != 0 ? 60 / (float)info.Speed : 0;
                                break;
                            case ShapeEditor.ShapeParameters.Tempo:
                                value = (float)info.Speed;
                                break;
                            case ShapeEditor.ShapeParameters.Phase:
                                value = (float)info.Phase;
                                break;
                            case ShapeEditor.ShapeParameters.Spread:
                                value = Convert.ToSingle(info.Spread);
                                break;
                            case ShapeEditor.ShapeParameters.PhaseOffset:
                                value = (float)info.PhaseOffset;
                                break;
                        }
                    } else if (ShapeInfo != null && ShapeInfo.ShapeInfo != null) {
                        float? generalValue = null;

                        switch (ContextShapeProperty) {
                            case ShapeEditor.ShapeParameters.Size:
                                generalValue = ShapeViewModel.getGeneralShapePropertyValue(ShapeInfo, AcwShapeFixtureProperty.Size);
                                value = generalValue == null ? 0 : ((float)generalValue * 100);
                                break;
                            case ShapeEditor.ShapeParameters.Speed:
                                generalValue = ShapeViewModel.getGeneralShapePropertyValue(ShapeInfo, AcwShapeFixtureProperty.Tempo);
                                value = generalValue == null || (float)generalValue == 0 ? 0 : 60 / (float)generalValue;
                                break;
                            case ShapeEditor.ShapeParameters.Tempo:
                                generalValue = ShapeViewModel.getGeneralShapePropertyValue(ShapeInfo, AcwShapeFixtureProperty.Tempo);
                                value = generalValue == null ? 0 : (float)generalValue;
                                break;
                            case ShapeEditor.ShapeParameters.Phase:
                                generalValue = ShapeViewModel.getGeneralShapePropertyValue(ShapeInfo, AcwShapeFixtureProperty.Phase);
                                value = generalValue == null ? 0 : (float)generalValue;
                                break;
                            case ShapeEditor.ShapeParameters.Spread:
                                generalValue = ShapeViewModel.getGeneralShapePropertyValue(ShapeInfo, AcwShapeFixtureProperty.Spread);
                                value = generalValue == null ? 1 : (float)generalValue;
                                break;
                            case ShapeEditor.ShapeParameters.PhaseOffset:
                                generalValue = ShapeViewModel.getGeneralShapePropertyValue(ShapeInfo, AcwShapeFixtureProperty.Offset);
                                value = generalValue == null ? 0 : (float)generalValue;
                                break;
                        }
                    } else {
                        // Without any shape information, a mixed value shows as 0.
                        value = 0;
                    }
                }

                return value;
            }
        }

        /// <summary>
        /// The row most recently clicked or tapped. The menu actions use it for the shape id and
        /// for the value they read.
        /// </summary>
        private ShapeFixtureViewModel ContextShapeFixture { get; set; }
        /// <summary>
        /// The column most recently clicked. Header taps set it to None, and EnterPress uses it to
        /// pick the unit conversion.
        /// </summary>
        private ShapeEditor.ShapeParameters ContextShapeProperty { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<ShapeFixtureViewModel> ShapeFixtureViewModelList {
            get { return (System.Collections.ObjectModel.ObservableCollection<ShapeFixtureViewModel>)this.GetValue(ShapeFixtureViewModelListProperty); }
            set { this.SetValue(ShapeFixtureViewModelListProperty, value); }
        }

        /// <summary>
        /// Replacing the provider disposes the previous one first. Dispose sets it to null this
        /// way.
        /// </summary>
        protected ActionProvider Provider {
            get { return this.actionProvider; }
            set {
                if (this.actionProvider != null) {
                    this.actionProvider.Dispose();
                }
                this.actionProvider = value;
            }
        }

        public MenuManager Menus { get; set; }

        /// <summary>
        /// Used to look up a fixture's handle when its info changes and to get the single-selection
        /// description.
        /// </summary>
        protected FixtureController Fixtures {
            get { return this.fixtureController; }
            set { this.fixtureController = value; }
        }

        /// <summary>
        /// Moves the ShapeFixtureUpdated subscription from the old controller to the new one. An
        /// equal value leaves the subscription as it is.
        /// </summary>
        protected ShapeController Shapes {
            get { return this.shapeController; }
            set {
                if (this.shapeController != value) {
                    if (this.shapeController != null) {
                        this.shapeController.ShapeFixtureUpdated -= shapeController_ShapeFixtureUpdated;
                    }
                    this.shapeController = value;
                    if (this.shapeController != null) {
                        this.shapeController.ShapeFixtureUpdated += shapeController_ShapeFixtureUpdated;
                    }
                }
            }
        }

        /// <summary>
        /// Can be raised on any thread; propertyUpdate moves the work onto the dispatcher.
        /// </summary>
        void shapeController_ShapeFixtureUpdated(object sender, IEnumerable<ShapeFixtureInformation> shapeFixturesInfo) {
            propertyUpdate(shapeFixturesInfo);
        }

        /// <summary>
        /// Runs on the UI thread, requeueing itself otherwise. Keys that are missing keep their
        /// earlier values. Fixtures must be assigned before ShapeInfo, because setting ShapeInfo
        /// refreshes the list, and that refresh looks up handles through Fixtures. ShapeEditor and
        /// MenuManager use direct casts, so a value of another type throws InvalidCastException.
        /// </summary>
        protected override void OnPropertiesChanged() {
            if (Dispatcher.CheckAccess()) {
                if (this.Properties != null) {
                    base.OnPropertiesChanged();
                    if (this.Properties.ContainsKey("Fixtures")) {
                        this.Fixtures = this.Properties["Fixtures"].Value as FixtureController;
                    }
                    if (this.Properties.ContainsKey("Shapes")) {
                        this.Shapes = this.Properties["Shapes"].Value as ShapeController;
                    }
                    if (this.Properties.ContainsKey("ShapeEditor")) {
                        this.Editor = (ShapeEditor)this.Properties["ShapeEditor"].Value;
                    }
                    if (this.Properties.ContainsKey("MenuManager")) {
                        this.Menus = (MenuManager)this.Properties["MenuManager"].Value;
                    }
                    if (this.Properties.ContainsKey("SelectedViewShape")) {
                        this.ShapeInfo = this.Properties["SelectedViewShape"].Value as ShapeStateInfo;
                    }
                }
            }
            else {
                Dispatcher.BeginInvoke((VoidHandler)(() => { this.OnPropertiesChanged(); }));
            }
        }

        /// <summary>
        /// Moves the Updated subscription to the new shape. Any actual change rebuilds the fixture
        /// list at once, and setting null rebuilds it from an empty sequence.
        /// </summary>
        private ShapeStateInfo ShapeInfo {
            get { return this.shapeInfo; }
            set {
                if (value != this.shapeInfo) {
                    if (this.shapeInfo != null) {
                        this.shapeInfo.Updated -= shapeInfo_Updated;
                    }
                    this.shapeInfo = value;
                    if (this.shapeInfo != null) {
                        this.shapeInfo.Updated += shapeInfo_Updated;
                    }
                    this.UpdateShapeFixtures();
                }
            }
        }

        /// <summary>
        /// Setting ShapeInfo and Shapes to null unhooks their events. Clearing ShapeInfo also syncs
        /// the list against an empty sequence before the list is disposed and cleared. base.Dispose
        /// runs even if one of these steps throws.
        /// </summary>
        public override void Dispose() {
            try {
                this.Menus = null;
                this.Provider = null;
                this.ShapeInfo = null;
                this.Shapes = null;
                this.ShapeFixtureViewModelList.DisposeAndClear();
                this.ShapeFixtureViewModelList = null;
            }
            finally {
                base.Dispose();
            }
        }

    }
}
