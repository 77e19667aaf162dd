/*
 * A layout control that shows a key-frame super shape in a DataGrid, one row per shape part and
 * one column per property. Layout properties arrive through OnPropertiesChanged, which runs on the
 * UI thread and reads the "ShapeHandle" and "IconController" entries. A new handle triggers the
 * inherited Fill. FillElements rebuilds ElementViewModels in row order and passes every property
 * type that has a visible value to FillColumnHeaders. FillColumns rebuilds the grid columns from
 * ColumnViewModels. Row buttons and the ViewKeyFrame command fire context events carrying the key
 * frame's playback and cue ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using Weltezo.General.WpfControlLibrary;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Weltezo.Menus;
using Weltezo.Menus.Triggers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Touch.Controls.PixelEffectEditor;

namespace Weltezo.Screens.Touch.Controls.EffectGridView
{
    [LayoutControl("KeyFrameShapeView")]
    [TemplatePart(Name = TemplatePartName, Type = typeof(DataGrid))]
    public class KeyFrameShapeView : EffectGridView
    {
        /// <summary>
        /// Must match the name of the DataGrid in the control template. OnApplyTemplate looks it
        /// up, and while Grid is null, incoming shape handles are ignored.
        /// </summary>
        public const string TemplatePartName = "PART_KeyFrameShapeGrid";

        public static RoutedUICommand ViewKeyFrame;

        static KeyFrameShapeView()
        {
            // One command shared by all instances; each instance binds its own handler in the
            // constructor.
            ViewKeyFrame = new RoutedUICommand("View Key Frame", "ViewKeyFrame", typeof(KeyFrameShapeView));
            // The property is registered with a null default, so the constructor gives each
            // instance its own collection instead of sharing one.
            ElementViewModelsProperty = DependencyProperty.Register("ElementViewModels", typeof(ObservableCollection<KeyFrameShapeElementViewModel>), typeof(KeyFrameShapeView),
                                                                    new UIPropertyMetadata(null));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(KeyFrameShapeView), new FrameworkPropertyMetadata(typeof(KeyFrameShapeView)));
        }

        public KeyFrameShapeView()
        {
            ElementViewModels = new ObservableCollection<KeyFrameShapeElementViewModel>();

            CommandBindings.Add(new CommandBinding(ViewKeyFrame, ViewKeyFrameExecuted));
        }

        /// <summary>
        /// Registers the event names this control may fire. Button_Click only matches the second
        /// name when the clicked button is named ViewKeyFrame.
        /// </summary>
        protected override void RegisterInterface()
        {
            Provider.TryRegisterEvent("KeyFramePropertiesChanged");
            Provider.TryRegisterEvent("KeyFrameShapeView.ViewKeyFrame.Click");
        }

        private KeyFrameShapeHandle selectedKeyFrameShapeHandle;

        /// <summary>
        /// Rows are rebuilt only when the handle actually changes, so sending the same handle again
        /// does nothing.
        /// </summary>
        private KeyFrameShapeHandle SelectedKeyFrameShapeHandle
        {
            get { return selectedKeyFrameShapeHandle; }
            set
            {
                if (selectedKeyFrameShapeHandle != value)
                {
                    selectedKeyFrameShapeHandle = value;
                    Fill();
                }
            }
        }

        protected override void OnPropertiesChanged()
        {
            // Property updates can arrive off the UI thread; those calls re-post the whole method
            // asynchronously and do nothing now.
            if (Dispatcher.CheckAccess())
            {
                if (Properties == null)
                {
                    return;
                }

                base.OnPropertiesChanged();

                if (Properties.ContainsKey("ShapeHandle"))
                {
                    // The handle is applied only once Grid exists. OnApplyTemplate calls this
                    // method again after finding the grid, which picks up a handle that arrived
                    // earlier.
                    if (Grid != null)
                    {
                        // The direct cast throws for any other type. A null handle still triggers
                        // Fill, which clears the rows without refilling the headers.
                        SelectedKeyFrameShapeHandle = (KeyFrameShapeHandle)Properties["ShapeHandle"].Value;
                    }
                }

                if (Properties.ContainsKey("IconController"))
                {
                    // A value that is not a WpfIconController becomes null, and the setter pushes
                    // that null to every row.
                    IconController = Properties["IconController"].Value as WpfIconController;
                }
            }
            else
                Dispatcher.BeginInvoke(new VoidHandler(OnPropertiesChanged), null);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            // Releasing anywhere outside a row header fires the edit-property event; releases on
            // row headers are not handled here.
            if (e.OriginalSource is UIElement &&
                VisualTreeHelperExtended.FindVisualParent<DataGridRowHeader>((UIElement)e.OriginalSource) == null)
            {
                FireEditPropertyEvent();
            }
        }

        protected void Button_Click(object sender, RoutedEventArgs e)
        {
            // The event name comes from the button's Name, so a button named ViewKeyFrame fires
            // "KeyFrameShapeView.ViewKeyFrame.Click". Only rows backed by a KeyFrameInfo fire
            // anything.
            Button button = e.OriginalSource as Button;

            if (button != null &&
                button.DataContext is KeyFrameShapeElementViewModel &&
                ((KeyFrameShapeElementViewModel)(button.DataContext)).ComponentInfo is KeyFrameInfo)
            {
                KeyFrameInfo keyFrame = ((KeyFrameShapeElementViewModel)(button.DataContext)).ComponentInfo as KeyFrameInfo;
                ContextExecutor.FireEvent(String.Format("KeyFrameShapeView.{0}.Click", button.Name),
                                          new ActionParameter("playbackId", keyFrame.PlaybackId),
                                          new ActionParameter("cueId", keyFrame.CueId)
                    );
            }
        }

        private void ViewKeyFrameExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter must be the row's view model; any other parameter, or a row
            // that is not a key frame, is ignored.
            if (e == null || e.Parameter == null)
            {
                return;
            }

            KeyFrameShapeElementViewModel elementViewModel = e.Parameter as KeyFrameShapeElementViewModel;
            if (elementViewModel == null)
            {
                return;
            }

            KeyFrameInfo keyFrame = elementViewModel.ComponentInfo as KeyFrameInfo;

            if (keyFrame != null)
            {
                ContextExecutor.FireEvent("KeyFrameShapeView.ViewKeyFrame.Click",
                                          new ActionParameter("playbackId", keyFrame.PlaybackId),
                                          new ActionParameter("cueId", keyFrame.CueId)
                    );
            }
        }

        #region ElementViewModels Property

        /// <summary>
        /// The dependency property behind the ElementViewModels property
        /// </summary>
        public static readonly DependencyProperty ElementViewModelsProperty;

        /// <summary>
        /// A collection of view models used to populate the grid with the shape, its direction, layers, key frames and transitions
        /// </summary>
        public ObservableCollection<KeyFrameShapeElementViewModel> ElementViewModels
        {
            get { return (ObservableCollection<KeyFrameShapeElementViewModel>)GetValue(ElementViewModelsProperty); }
            set { SetValue(ElementViewModelsProperty, value); }
        }

        #endregion ElementViewModels Property

        public override void OnApplyTemplate()
        {
            // Exceptions are logged and not rethrown, so a failed template leaves Grid null and
            // the grid unfilled.
            try
            {
                base.OnApplyTemplate();
                Grid = Template.FindName(TemplatePartName, this) as DataGrid;
                OnPropertiesChanged();
            }
            catch (Exception e)
            {
                ExceptionManager.LogException(e, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Row order: the shape, its direction, then each layer followed by its key frames by
        /// StartTime, each with its transition directly beneath. For example, frames starting at 2
        /// and 1 give layer, frame 1, transition, frame 2, transition.
        /// </summary>
        protected override void FillElements()
        {
            ElementViewModels.Clear();
            // With no handle, or when the editor shape is not a SuperShapeInfo, the rows stay
            // cleared and the column headers are left as they were.
            SuperShapeInfo selectedShape = SelectedKeyFrameShapeHandle?.Info?.EffectEditorShapeInformation as SuperShapeInfo;
            if (selectedShape != null)
            {
                // Keyed by property id. Later rows overwrite earlier ones, so each column header
                // takes its property from the last row that shows a value for it.
                Dictionary<string, ElementPropertyViewModel> propertyTypes = new Dictionary<string, ElementPropertyViewModel>();
                KeyFrameShapeElementViewModel superShapeElement = AddKeyFrameShapeElementModelAndSetProperties(selectedShape, null, ref propertyTypes);
                AddKeyFrameShapeElementModelAndSetProperties(selectedShape.Direction, superShapeElement, ref propertyTypes);
                foreach (KeyFrameShapeInfo layer in selectedShape.Layers)
                {
                    // Layers are given no parent, so they are not nested under the shape row.
                    KeyFrameShapeElementViewModel layerViewModel = AddKeyFrameShapeElementModelAndSetProperties(layer, null, ref propertyTypes);
                    foreach (KeyFrameInfo keyFrame in layer.KeyFrames.OrderBy(frame => frame.StartTime))
                    {
                        KeyFrameShapeElementViewModel keyFrameVM = AddKeyFrameShapeElementModelAndSetProperties(keyFrame, layerViewModel, ref propertyTypes);
                        AddKeyFrameShapeElementModelAndSetProperties(keyFrame.Transition, keyFrameVM, ref propertyTypes);
                    }
                }

                FillColumnHeaders(propertyTypes.Values);
            }
        }

        protected override void FillColumns()
        {
            if (Grid != null)
            {
                // The first existing column, defined by the template, is kept and every other
                // column is replaced.
                DataGridColumn noImageColumn = Grid.Columns.FirstOrDefault();
                Grid.Columns.Clear();
                Grid.Columns.Add(noImageColumn);
                foreach (EffectGridColumnHeaderViewModel propertyInfo in ColumnViewModels)
                {
                    EffectGridElementPropertyColumn newColumn = new EffectGridElementPropertyColumn();
                    newColumn.CellTemplate = CellTemplateSelector.DefaultTemplate;
                    // The column is added before its settings are applied; PropertyId then tells
                    // each of its cells which property to look up through the converter.
                    Grid.Columns.Add(newColumn);

                    newColumn.MinWidth = 40d;
                    // Sized to its header, with the minimum width above as a floor.
                    newColumn.Width = new DataGridLength(50, DataGridLengthUnitType.SizeToHeader);
                    newColumn.Header = propertyInfo;
                    newColumn.PropertyId = propertyInfo.PropertyId;
                    newColumn.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Creates the row view model, gives it the current IconController, and appends it, so rows
        /// appear in call order. The property types are collected as a side effect.
        /// </summary>
        private KeyFrameShapeElementViewModel AddKeyFrameShapeElementModelAndSetProperties(EffectInfoBase componentInfo, KeyFrameShapeElementViewModel parent, ref Dictionary<string, ElementPropertyViewModel> propertyTypes)
        {
            KeyFrameShapeElementViewModel result = new KeyFrameShapeElementViewModel(componentInfo, parent, NumberOfWheels, ContextExecutor);

            result.IconController = IconController;

            ElementViewModels.Add(result);
            foreach (var y in result.Properties)
            {
                // Only properties with a non-empty display value count, so a property that no row
                // shows gets no column.
                if (y.Value.DisplayValue != String.Empty)
                    propertyTypes[y.Key] = y.Value;
            }

            return result;
        }

        private WpfIconController iconController;

        public WpfIconController IconController
        {
            get
            {
                return iconController;
            }
            set
            {
                // Existing rows get the new controller here; rows created later receive it in
                // AddKeyFrameShapeElementModelAndSetProperties.
                if (value != iconController)
                {
                    iconController = value;
                    foreach (var keyFrameShapeElementViewModel in ElementViewModels)
                    {
                        keyFrameShapeElementViewModel.IconController = iconController;
                    }
                }
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            // Each row view model is disposed after the base view.
            foreach (var elementViewModel in ElementViewModels)
            {
                elementViewModel.Dispose();
            }
        }
    }
}
