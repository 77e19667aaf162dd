using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Menus;
using Weltezo.Menus.Keyboard;
using Weltezo.Menus.Property;
using Weltezo.Menus.Providers;
using Weltezo.Screens.Layout;
using Weltezo.Screens.Layout.Wpf;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Editor.Programmer;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Media;
using Weltezo.Titan.Controllers.TextInput;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Info.Shapes;
using Weltezo.Titan.PixelMapper.WpfRenderer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Wintellect.PowerCollections;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    [MenuProvider("PixelMapper")]
    [LayoutControl("PixelEffectEditor")]
    public class EffectEditor : SkinableScreenControl
    {
        static EffectEditor()
        {
            // Makes the control take its template from the theme style keyed on EffectEditor.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EffectEditor), new FrameworkPropertyMetadata(typeof(EffectEditor)));
        }

        #region Fields

        /// <summary>
        /// The locate black command
        /// </summary>
        public static RoutedUICommand LocateBlack = new RoutedUICommand("Locate Black", "LocateBlack", typeof(EffectEditor));

        /// <summary>
        /// The move up order command value.
        /// </summary>
        public static RoutedUICommand MoveUpOrder = new RoutedUICommand("Move Up Order", "MoveUpOrder", typeof(EffectEditor));

        /// <summary>
        /// The move down order command value.
        /// </summary>
        public static RoutedUICommand MoveDownOrder = new RoutedUICommand("Move Down Order", "MoveDownOrder", typeof(EffectEditor));

        /// <summary>
        /// Property for when a item is selected (Dependency property)
        /// </summary>
        public static readonly DependencyProperty ItemSelectedProperty = DependencyProperty.Register("ItemSelected", typeof(bool), typeof(EffectEditor), new UIPropertyMetadata(false));

        /// <summary>
        /// Store whether adding to the selection or replacing
        /// </summary>
        public static readonly DependencyProperty AddSelectProperty = DependencyProperty.Register("AddSelect", typeof(bool), typeof(EffectEditor), new FrameworkPropertyMetadata(false, OnAddSelectChanged));

        /// <summary>
        /// Set when AddSelect becomes true and cleared by every SelectElements call; see
        /// OnAddSelectChanged.
        /// </summary>
        private bool nextSelectionIsSolo;

        /// <summary>
        /// The currently selected tree items.
        /// </summary>
        private Set<PixelMapElementViewModel> selectedItems = new Set<PixelMapElementViewModel>();

        /// <summary>
        /// Property for selected items (Dependency property)
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register("SelectedItems", typeof(ObservableCollection<object>), typeof(EffectEditor), new PropertyMetadata(null));

        /// <summary>
        /// Property for the list of items for previews (Dependency property)
        /// </summary>
        public static readonly DependencyProperty PreviewViewModelsProperty = DependencyProperty.Register("PreviewViewModels", typeof(ObservableCollection<PreviewViewModel>), typeof(EffectEditor), new PropertyMetadata(null));
        /// <summary>
        /// Set by UpdatePreviews whenever any keyframe shape preview is present.
        /// </summary>
        public static readonly DependencyProperty ShowTransportControlsProperty = DependencyProperty.Register("ShowTransportControls", typeof(bool), typeof(EffectEditor), new PropertyMetadata(false));

        /// <summary>
        /// Property for the list of effects shown in the tree (Dependency property)
        /// </summary>
        public static readonly DependencyProperty EffectTreeViewModelsProperty = DependencyProperty.Register("EffectTreeViewModels", typeof(ObservableCollection<IEffectEditorTreeItemViewModel>), typeof(EffectEditor), new UIPropertyMetadata(null));

        /// <summary>
        /// Property for the mix of properties for selected elements (Dependency property)
        /// </summary>
        public static readonly DependencyProperty SelectedElementsPropertiesProperty = DependencyProperty.Register("SelectedElementsProperties", typeof(ObservableCollection<ElementPropertyViewModel>), typeof(EffectEditor), new UIPropertyMetadata(null));

        /// <summary>
        /// Property for whether to show the add pane or not (Dependency property)
        /// </summary>
        public static readonly DependencyProperty AddPaneVisibleProperty = DependencyProperty.Register("AddPaneVisible", typeof(bool), typeof(EffectEditor), new UIPropertyMetadata(false));

        /// <summary>
        /// Property for setting which tab of the add pane to start with (Dependency property)
        /// </summary>
        public static readonly DependencyProperty AddPaneTabIndexProperty = DependencyProperty.Register("AddPaneTabIndex", typeof(int), typeof(EffectEditor), new UIPropertyMetadata(0));

        /// <summary>
        /// Property for setting the overlay state of the view controller (Dependency property)
        /// </summary>
        public static readonly DependencyProperty OverlayStateProperty = DependencyProperty.Register("OverlayState", typeof(FixtureOverlay), typeof(EffectEditor), new UIPropertyMetadata(FixtureOverlay.Off));

        /// <summary>
        /// Property for setting the pixel map display mode. (Dependency property)
        /// </summary>
        public static readonly DependencyProperty PixelMapDisplayProperty = DependencyProperty.Register("PixelMapDisplay", typeof(PixelMapDisplayMode), typeof(EffectEditor), new UIPropertyMetadata(PixelMapDisplayMode.Auto));

        /// <summary>
        /// Current fixture controller object
        /// </summary>
        private FixtureController fixtures;

        /// <summary>
        /// The <see cref="PixelMapEditor"/> object to use as context for the effect keyframes.
        /// </summary>
        private PixelMapEditor controller;

        /// <summary>
        /// The <see cref="KeyFrameShapeEditor"/> object to use as context for the super effects.
        /// </summary>
        private KeyFrameShapeEditor keyFrameEditor;

        /// <summary>
        /// Private number of wheels setting
        /// </summary>
        private int numberOfWheels;

        /// <summary>
        /// The <see cref="TitanSurfaceController"/> object to use as context for the file icons.
        /// </summary>
        private TitanSurfaceController titanSurfaceController;

        /// <summary>
        /// The <see cref="AvailableSurfaces"/> collection. 
        /// </summary>
        public static readonly DependencyProperty AvailableSurfacesProperty = DependencyProperty.Register("AvailableSurfaces", typeof(List<Tuple<int, string>>), typeof(EffectEditor), new UIPropertyMetadata(null));

        /// <summary>
        /// Property for icon controller for the home button in the tab control (Dependency property)
        /// </summary>
        public static readonly DependencyProperty IconControllerProperty = DependencyProperty.Register("IconController", typeof(IconController), typeof(EffectEditor), new UIPropertyMetadata(null));

        #endregion
        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public EffectEditor()
        {
            this.AddEventHandlers();

            this.AddCommandBindings();

            // Created here so the handlers never see them null. SelectedElementsProperties stays
            // null until the first property update.
            this.EffectTreeViewModels = new ObservableCollection<IEffectEditorTreeItemViewModel>();
            this.PreviewViewModels = new ObservableCollection<PreviewViewModel>();
            this.SelectedItems = new ObservableCollection<object>();

            // Runs after the command bindings and collections exist.
            this.RegisterInterface();
        }

        /// <summary>
        /// Adds event handlers for rendering commands higher in the chain
        /// </summary>
        private void AddEventHandlers()
        {
            // Attached to the control itself, so routed events bubbling from any descendant reach
            // these handlers.
            this.AddHandler(MouseLeftButtonUpEvent, new RoutedEventHandler(this.TreeViewItemClicked));
            this.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(this.ButtonClicked));
            this.AddHandler(MouseDoubleClickEvent, new RoutedEventHandler(this.MouseDoubleClicked));
            this.AddHandler(PixelMapViewer.ElementSelectedEvent, new PixelMapViewer.ElementSelectedEventHandler(this.ElementClicked));

            this.AddHandler(KeyFrameTimelineView.KeyFrameDragEvent, new KeyFrameTimelineView.KeyFrameDragEventHandler(KeyFrameDrag));
            this.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(KeyFrameTimelineDrag));
            this.AddHandler(ViewModelSelectionArea.SelectionChangedEvent, new ViewModelSelectionChangedEventHandler(this.SelectionChanged));
        }

        /// <summary>
        /// Adds the command bindings.
        /// </summary>
        private void AddCommandBindings()
        {
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.New, this.NewCommandExecuted));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, this.DeleteCommandExecuted));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, this.CopyCommandExecuted));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, this.CloseCommandExecuted));
            this.CommandBindings.Add(new CommandBinding(EffectEditor.LocateBlack, this.LocateBlackExecuted));
            this.CommandBindings.Add(new CommandBinding(EffectEditor.MoveUpOrder, this.MoveUpOrderExecuted, this.CanExecuteMoveOrderCommand));
            this.CommandBindings.Add(new CommandBinding(EffectEditor.MoveDownOrder, this.MoveDownOrderExecuted, this.CanExecuteMoveOrderCommand));

            this.CommandBindings.Add(new CommandBinding(MediaCommands.Pause, this.PauseCommandExecuted));
            this.CommandBindings.Add(new CommandBinding(MediaCommands.Play, this.PlayCommandExecuted));
            this.CommandBindings.Add(new CommandBinding(MediaCommands.PreviousTrack, this.PreviousTrackCommandExecuted));
        }

        /// <summary>
        /// Locates black to the current fixture selection
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void LocateBlackExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ContextExecutor.FireEvent("LocateBlack");
        }

        /// <summary>
        /// Determines whether the move up or down order commands can execute.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The arguments.</param>
        private void CanExecuteMoveOrderCommand(object sender, CanExecuteRoutedEventArgs args)
        {
            // Enabled whenever a layer or keyframe is selected, even one already at an edge. The
            // move methods skip such cases themselves.
            args.CanExecute = this.selectedItems.Any(item => item.Source is LayerInfo || item.Source is KeyFrameInfo);
        }

        /// <summary>
        /// Moves the order of the selected layers or keyframes down.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void MoveDownOrderExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            IEnumerable<EffectInfoBase> movedItems = this.MoveSelectedLayers(moveUp: false);
            movedItems = movedItems.Concat(this.MoveSelectedKeyFrames(moveUp: false));

            // SelectElements honours add-select and Ctrl, so whether the moved items replace the
            // selection depends on that state.
            this.SelectElements(movedItems);
        }

        /// <summary>
        /// Moves the order of the selected layers or keyframes up.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void MoveUpOrderExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            IEnumerable<EffectInfoBase> movedItems = this.MoveSelectedLayers(moveUp: true);
            movedItems = movedItems.Concat(this.MoveSelectedKeyFrames(moveUp: true));

            this.SelectElements(movedItems);
        }

        /// <summary>
        /// Moves the selected layers.
        /// </summary>
        /// <param name="moveUp">if set to <c>true</c> [move up].</param>
        /// <returns>
        /// A list of the layer items that were moved.
        /// </returns>
        private List<EffectInfoBase> MoveSelectedLayers(bool moveUp)
        {
            List<EffectInfoBase> movedItems = new List<EffectInfoBase>();

            // Groups selected layers by their parent effect. Layers whose parent is not an effect
            // are ignored here.
            foreach (IGrouping<EffectInfo, LayerInfo> layerGroups in this.selectedItems.Where(item => item.Source is LayerInfo && item.Parent.Source is EffectInfo)
                                                                                       .ToLookup(layer => (EffectInfo)layer.Parent.Source, layer => (LayerInfo)layer.Source))
            {
                // Pairs each selected layer with its index in the effect's Layers. The join keeps
                // the effect's layer order, not the selection order.
                IEnumerable<Tuple<LayerInfo, int>> sortedLayers = layerGroups.Key.Layers.Select((layer, index) => new Tuple<LayerInfo, int>(layer, index))
                                                                                        .Join(layerGroups, l => l.Item1, l => l, (l1, l2) => l1);
                if (!moveUp)
                {
                    // Moving down walks from the lowest selected layer upward, mirroring the
                    // upward case, so the unselected neighbour ends up on the far side of the
                    // selected block.
                    sortedLayers = sortedLayers.Reverse();
                }

                foreach (Tuple<LayerInfo, int> layerTuple in sortedLayers)
                {
                    int newIndex = layerTuple.Item2;
                    newIndex = moveUp ? newIndex - 1 : newIndex + 1;

                    // Only the first layer processed can reach this edge: moving up it has the
                    // lowest index, moving down the highest. When it does, no layer in the group
                    // is reordered and all of them are returned for reselection.
                    if (newIndex < 0 || newIndex >= layerGroups.Key.Layers.Count)
                    {
                        movedItems.AddRange(sortedLayers.Select(l => l.Item1));
                        break;
                    }

                    ContextExecutor.FireEvent("ReorderEffectLayer", new ActionParameter("effectId", layerGroups.Key.Id), new ActionParameter("layerId", layerTuple.Item1.Id), new ActionParameter("moveUpOrder", moveUp));
                    // The slot is read after the reorder event has fired; which layer it holds
                    // depends on whether that event has already applied the move.
                    movedItems.Add(layerGroups.Key.Layers[newIndex]);
                }
            }

            return movedItems;
        }

        /// <summary>
        /// Moves the selected frames for keyframe shape layers.
        /// </summary>
        /// <param name="moveUp">if set to <c>true</c> [move up].</param>
        /// <returns>
        /// A list of the keyframe items that were moved.
        /// </returns>
        private List<EffectInfoBase> MoveSelectedKeyFrames(bool moveUp)
        {
            var movedKeyFrames = new List<EffectInfoBase>();

            // Groups selected keyframes by their parent keyframe shape. Frames under any other
            // parent are ignored.
            foreach (IGrouping<KeyFrameShapeInfo, KeyFrameInfo> keyFrameGroup in this.selectedItems.Where(item => item.Source is KeyFrameInfo && item.Parent.Source is KeyFrameShapeInfo)
                                                                                                    .ToLookup(layer => (KeyFrameShapeInfo)layer.Parent.Source, layer => (KeyFrameInfo)layer.Source))
            {
                // Every selected frame is returned whether it moved or not, so the reselect after
                // the move keeps them all selected.
                movedKeyFrames.AddRange(keyFrameGroup.ToList());

                // Indexes come from start-time order, not from the order of the KeyFrames
                // collection. Swapping start times is how a frame changes position.
                List<KeyFrameInfo> allKeyFrames = keyFrameGroup.Key.KeyFrames.OrderBy(frame => frame.StartTime).ToList();
                IEnumerable<Tuple<KeyFrameInfo, int>> keyFrames = allKeyFrames.Select((layer, index) => new Tuple<KeyFrameInfo, int>(layer, index))
                                                                              .Join(keyFrameGroup, l => l.Item1, l => l, (l1, l2) => l1)
                                                                              .ToList();
                // The whole group is skipped when its outermost selected frame is already first or
                // last, so the selected frames keep their spacing relative to each other.
                if (moveUp)
                {
                    if (keyFrames.First().Item2 <= 0)
                    {
                        continue;
                    }

                    // Moving up runs from the latest selected frame back to the earliest. In
                    // forward order the same example would end as C, A, B. Moving down keeps
                    // forward order for the same reason: the displaced unselected neighbour must
                    // end up on the far side of the block.
                    keyFrames = keyFrames.Reverse();
                }
                else if (keyFrames.Last().Item2 >= allKeyFrames.Count - 1)
                {
                    continue;
                }

                foreach (Tuple<KeyFrameInfo, int> keyFrameTuple in keyFrames)
                {
                    int newIndex = moveUp ? keyFrameTuple.Item2 - 1 : keyFrameTuple.Item2 + 1;
                    double originalStartTime = keyFrameTuple.Item1.StartTime;
                    // Swaps start times with the neighbour at newIndex, reading this frame's time
                    // fresh so that earlier swaps in the loop carry through. Example: frames A, B
                    // and C at times 1, 2 and 3, with B and C selected and moving up. C swaps with
                    // B (C=2, B=3), then B swaps with A (B=1, A=3), giving the order B, C, A.
                    this.MoveKeyFrame(keyFrameTuple.Item1, allKeyFrames[newIndex].StartTime);
                    this.MoveKeyFrame(allKeyFrames[newIndex], originalStartTime);
                }
            }

            return movedKeyFrames;
        }

        /// <summary>
        /// Moves the key frame to the specified start time.
        /// </summary>
        /// <param name="keyFrame">The key frame.</param>
        /// <param name="startTime">The start time.</param>
        private void MoveKeyFrame(KeyFrameInfo keyFrame, double startTime)
        {
            // The value is set locally first so that the next swap in MoveSelectedKeyFrames reads
            // the updated start time. The same value is then written back through the event route.
            keyFrame.StartTimeProperty.SetValue(startTime, MenuPropertyAuthorCredentials.Owner);

            Action<Dictionary<string, object>> writebackAction = this.CreateWriteBackAction(keyFrame);
            writebackAction(new Dictionary<string, object>() { { keyFrame.StartTimeProperty.Id, startTime } });
        }

        #endregion

        #region Provider code

        /// <summary>
        /// Action provider variable
        /// </summary>
        protected ActionProvider actionProvider = new ActionProvider();

        /// <summary>
        /// Property to get action provider
        /// </summary>
        protected ActionProvider Provider
        {
            get
            {
                return this.actionProvider;
            }

            set
            {
                // The current provider is disposed before being replaced, so setting null, as
                // Dispose does, releases it.
                if (this.actionProvider != null)
                {
                    this.actionProvider.Dispose();
                }

                this.actionProvider = value;
            }
        }

        /// <summary>
        /// Initialises the provider
        /// </summary>
        private void RegisterInterface()
        {
            // Skipped entirely when no executor exists, leaving the provider without
            // registrations.
            if (ProviderBase.Executor != null)
            {
                this.Provider.TryRegisterEvent("AddElement");
                this.Provider.TryRegisterEvent("AddLayer");
                this.Provider.TryRegisterEvent("KeyFrameShape.AddLayer");
                this.Provider.TryRegisterEvent("AddElementAnimation");
                this.Provider.TryRegisterEvent("AddEffectAnimation");
                this.Provider.TryRegisterEvent("DeleteEffect");
                this.Provider.TryRegisterEvent("DeleteElement");
                this.Provider.TryRegisterEvent("DeleteElementAnimation");
                this.Provider.TryRegisterEvent("DeleteEffectAnimation");
                this.Provider.TryRegisterEvent("DeleteKeyFrameShape");
                this.Provider.TryRegisterEvent("DeleteKeyFrame");
                this.Provider.TryRegisterEvent("EffectPropertiesChanged");
                this.Provider.TryRegisterEvent("KeyFramePropertiesChanged");
                this.Provider.TryRegisterEvent("SelectEffect");
                this.Provider.TryRegisterEvent("CreateEffect");
                this.Provider.TryRegisterEvent("CreateKeyFrameShape");
                this.Provider.TryRegisterEvent("LocateBlack");
                this.Provider.TryRegisterEvent("PlayKeyFrameShape");
                this.Provider.TryRegisterEvent("PauseKeyFrameShape");
                this.Provider.TryRegisterEvent("RestartKeyFrameShape");
                this.Provider.TryRegisterEvent("ReorderEffectLayer");

                this.Provider.TryRegisterEvent("KeyFrameShape.Direction.SetValue");
                this.Provider.TryRegisterEvent("KeyFrameShape.AddFrame");
                this.Provider.TryRegisterEvent("KeyFrameShape.EditFrame");
                this.Provider.TryRegisterEvent("KeyFrame.UpdateProperties");
                this.Provider.TryRegisterEvent("KeyFrameShape.Off.SetValue");
                this.Provider.TryRegisterEvent("KeyFrameShape.Reversed.SetValue");
                this.Provider.TryRegisterEvent("KeyFrameShape.SpeedFader.SetValue");
                this.Provider.TryRegisterEvent("KeyFrameShape.FixtureOverlap.SetValue");
                this.Provider.TryRegisterEvent("KeyFrameShape.PhaseMaster.SetValue");
                this.Provider.TryRegisterEvent("KeyFrame.Transition.SetTransition");
                this.Provider.TryRegisterEvent("KeyFrame.Transition.SetProperty");

                this.Provider.TryRegisterEvent("BeginWheelEdit.MenuProperty");

                // Registers this control's menu actions once the event names are in place.
                this.Provider.RegisterProvider(this);
            }
        }

        #endregion

        #region Mouse event handlers

        /// <summary>
        /// Handles button clicked events
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        protected void ButtonClicked(object sender, RoutedEventArgs e)
        {
            // Clicks bubble here from any button in the control; the button's Name selects the
            // action.
            ButtonBase button = e.OriginalSource as ButtonBase;
            if (button != null)
            {
                switch (button.Name)
                {
                    case "ColourSelect":
                        // Colour and font pickers open the button's own context menu, placed
                        // against the button.
                        button.ContextMenu.PlacementTarget = button;
                        button.ContextMenu.IsOpen = true;
                        break;
                    case "TextEntry":
                        {
                            ElementStringPropertyViewModel prop = button.DataContext as ElementStringPropertyViewModel;
                            if (prop != null)
                            {
                                this.StartTextEdit(prop.Property);
                            }

                            break;      
                        }

                    case "FontSelect":
                        button.ContextMenu.PlacementTarget = button;
                        button.ContextMenu.IsOpen = true;
                        break;
                    case "SelectPicture":
                        ElementPicturePropertyViewModel prop2 = button.DataContext as ElementPicturePropertyViewModel;
                        // Preloads the current icon as the pending one before the picture editor
                        // starts.
                        this.Editor.PendingIcon = IconController.GetIconIdFromTitanId(prop2.TitanId);

                        this.ContextExecutor.FireEvent("StartPictureEdit");
                        break;
                    case "AddPicture":
                        this.ContextExecutor.FireEvent("StartPictureEdit");
                        break;
                    case "ImportPicture":
                        this.ContextExecutor.FireEvent("StartPictureImport");
                        break;
                }

                // Checked separately from the switch: value label taps start a wheel edit.
                if (button.Name == "ValueLabel")
                {   
                    var label = e.OriginalSource as FrameworkElement;
                    var prop = label.DataContext as ElementPropertyViewModel;
                    if (prop != null)
                    {
                        // Only numeric property kinds open a wheel edit; a tap on the value label
                        // of any other kind does nothing.
                        if (prop is ElementDoublePropertyViewModel || prop is ElementPropertyIntViewModel || prop is ElementBeatCountPropertyViewModel)
                        {
                            // Wheel indexes are assigned 0, 1, 2 and so on in WheelAssignments
                            // order. The wheel callbacks below use the same index to look the
                            // property back up.
                            int count = 0;
                            var parameters = new Titan.Controllers.WheelViewParameters(
                                this.NumberOfWheels,
                                string.Empty,
                                string.Empty,
                                false,
                                prop.WheelAssignments.ToDictionary(
                                    k => count++,
                                    v => v.ContextElement.Properties[0]));

                            this.ContextExecutor.FireEvent(
                                "BeginWheelEdit.MenuProperty",
                                new ActionParameter("WheelChangedAction", new Action<double, int, bool, double>(
                                    (double delta, int index, bool shiftEnabled, double timeDelta) =>
                                    {
                                        // Indexes beyond the assignment list are ignored, such as
                                        // the third wheel when only two properties are assigned.
                                        if (index < prop.WheelAssignments.Count)
                                        {
                                            // Invoke blocks the caller until the increment has run
                                            // on the control's thread, where the view models live.
                                            this.Dispatcher.Invoke(new Action(() =>
                                            {
                                                // Editing a value ends add-select, so the next tap
                                                // replaces the selection.
                                                this.AddSelect = false;

                                                var vm = prop.WheelAssignments[index];
                                                if (vm != null)
                                                {
                                                    vm.IncrementValue(delta, shiftEnabled);
                                                }
                                            }));
                                        }
                                    })),
                                new ActionParameter("WheelStepAction", new Action<double, int, bool, double>(
                                    (double delta, int index, bool shiftEnabled, double timeDelta) =>
                                    {
                                        if (index < prop.WheelAssignments.Count)
                                        {
                                            this.Dispatcher.Invoke(new Action(() =>
                                            {
                                                this.AddSelect = false;

                                                var vm = prop.WheelAssignments[index];
                                                if (vm != null)
                                                {
                                                    vm.StepValue(delta, shiftEnabled);
                                                }
                                            }));
                                        }
                                    })),
                                new ActionParameter("WheelParameters", parameters),
                                new ActionParameter("StartAction", new Action(() =>
                                {
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        prop.HasTextFocus = true;
                                    }));
                                })),
                                new ActionParameter("FinishAction", new Action(() =>
                                {
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        // Clears wheel and text focus on every property, not only
                                        // those assigned to this edit.
                                        foreach (var wprop in this.SelectedElementsProperties)
                                        {
                                            wprop.ActiveOnWheels = false;
                                            wprop.HasTextFocus = false;
                                        }
                                    }));
                                })),
                                new ActionParameter("SourceProperty", prop.ContextElement.Properties.FirstOrDefault()));

                            // Highlights the properties now driven by the wheels. This runs after
                            // the event fires and is undone by FinishAction.
                            foreach (var wprop in this.SelectedElementsProperties)
                            {
                                wprop.ActiveOnWheels = prop.WheelAssignments.Any(p => p == wprop);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles mouse double clicked events
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        protected void MouseDoubleClicked(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is FrameworkElement)
            {
                FrameworkElement parent = VisualTreeHelperExtended.FindVisualParent<System.Windows.Controls.Button>((FrameworkElement)e.OriginalSource);

                if (parent != null)
                {
                    // Double-tapping a value label resets it.
                    if (parent.Name == "ValueLabel")
                    {
                        var prop = parent.DataContext as ElementPropertyViewModel;
                        prop.ResetValue();
                    }
                }
                else
                {
                    FrameworkElement headerText = VisualTreeHelperExtended.FindVisualParent<ContentPresenter>((FrameworkElement)e.OriginalSource);
                    if (headerText != null)
                    {
                        if (headerText.Name == "PART_Header")
                        {
                            if (headerText.DataContext is PixelMapElementViewModel)
                            {
                                this.SelectElement(headerText.DataContext as PixelMapElementViewModel);
                                this.AddPaneVisible = true;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Handles element click event
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PixelMapViewer.EffectElementSelectedEventArgs" /> instance containing the event data.</param>
        public void ElementClicked(object sender, PixelMapViewer.EffectElementSelectedEventArgs e)
        {
            this.SelectElement(e.Item);
        }

        /// <summary>
        /// Property for item being selected
        /// </summary>
        public bool ItemSelected
        {
            get
            {
                return (bool)GetValue(ItemSelectedProperty);
            }

            set
            {
                SetValue(ItemSelectedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets whether we have modifier keys down to add to selection
        /// </summary>
        public bool AddSelect
        {
            get { return (bool)this.GetValue(AddSelectProperty); }
            set { this.SetValue(AddSelectProperty, value); }
        }

        /// <summary>
        /// Gets called when the AddSelect dependency property is changed
        /// </summary>
        /// <param name="d">The dependency object the property is rad on.</param>
        /// <param name="e">A <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnAddSelectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EffectEditor o = (EffectEditor)d;
            bool oldAddSelect = (bool)e.OldValue;
            bool newAddSelect = o.AddSelect;
            o.OnAddSelectChanged(oldAddSelect, newAddSelect);
        }

        /// <summary>
        /// Gets called when the value of the <see cref="AddSelect"/> dependency property changed.
        /// </summary>
        /// <param name="oldAddSelect">The old add select value.</param>
        /// <param name="newAddSelect">The new add select value.</param>
        protected virtual void OnAddSelectChanged(bool oldAddSelect, bool newAddSelect)
        {
            // Turning add-select on arms a one-shot replace: the next selection still starts
            // afresh and later ones accumulate. Turning it off clears the flag, but replacing is
            // then the default anyway.
            this.nextSelectionIsSolo = newAddSelect;
        }

        /// <summary>
        /// Handles the selection change event in the tree view
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Weltezo.General.WpfControlLibrary.ViewModelSelectionEventArgs"/> instance containing the event data.</param>
        private void SelectionChanged(object sender, ViewModelSelectionEventArgs e)
        {
            // Preview notifications are ignored, so only committed selection changes apply.
            // Entries that are not element view models are dropped.
            if (!e.Preview)
            {
                this.SelectElements(e.Selection.Select(i => i as PixelMapElementViewModel).Where(i => i != null));
            }
        }

        /// <summary>
        /// Handles tree selected item changed event
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        protected void TreeViewItemClicked(object sender, RoutedEventArgs e)
        {
            FrameworkElement itemHeader = e.OriginalSource as FrameworkElement;
            if (itemHeader != null && itemHeader.DataContext is PixelMapElementViewModel)
            {
                var item = (PixelMapElementViewModel)itemHeader.DataContext;
                this.SelectElement(item);
            }

            // The first item in the selection drives the pixel map handle; selecting an effect
            // root fires nothing.
            if (this.selectedItems.Count > 0)
            {
                PixelMapElementViewModel item = this.selectedItems.First();
                if (item != null && !(item.Source is EffectInfo))
                {
                    if (item.Source is LayerInfo || item.Source is EffectVisualInfo)
                    {
                        // Ids depend on depth: a layer sits under its effect, an element under a
                        // layer and an animation under an element. 0 fills the levels below the
                        // item.
                        this.ContextExecutor.FireEvent("SelectPixelMapHandle", new ActionParameter("effectId", item.Parent.Source.Id), new ActionParameter("layerId", item.Source.Id), new ActionParameter("elementId", 0), new ActionParameter("animationId", 0));
                    }
                    else if (item.Source is ElementInfo)
                    {
                        this.ContextExecutor.FireEvent("SelectPixelMapHandle", new ActionParameter("effectId", item.Parent.Parent.Source.Id), new ActionParameter("layerId", item.Parent.Source.Id), new ActionParameter("elementId", item.Source.Id), new ActionParameter("animationId", 0));
                    }
                    else if (item.Source is AnimationInfo)
                    {
                        this.ContextExecutor.FireEvent("SelectPixelMapHandle", new ActionParameter("effectId", item.Parent.Parent.Parent.Source.Id), new ActionParameter("layerId", item.Parent.Parent.Source.Id), new ActionParameter("elementId", item.Parent.Source.Id), new ActionParameter("animationId", item.Source.Id));
                    }
                }
            }
        }

        /// <summary>
        /// Selects an effect element from its underlying source, 
        /// </summary>
        /// <param name="infoObject">The info object.</param>
        private void SelectElement(EffectInfoBase infoObject)
        {
            PixelMapElementViewModel elementViewModel = this.FindViewModel(infoObject);
            if (elementViewModel != null)
            {
                this.SelectElement(elementViewModel);
            }
        }

        /// <summary>
        /// Selects an collection of effect elements from their underlying source.
        /// </summary>
        /// <param name="infoObjects">The info objects.</param>
        private void SelectElements(IEnumerable<EffectInfoBase> infoObjects)
        {
            this.SelectElements(infoObjects.SelectNotNull(i => this.FindViewModel(i)).ToList());
        }

        /// <summary>
        /// Finds the view model associated with the passed in info object.
        /// </summary>
        /// <param name="infoObject">The info object.</param>
        /// <returns>
        /// The <see cref="PixelMapElementViewModel"/> associated with the <see cref="EffectInfoBase"/> passed in or <c>null</c>.
        /// </returns>
        private PixelMapElementViewModel FindViewModel(EffectInfoBase infoObject)
        {
            foreach (PixelMapElementViewModel treeViewModel in this.EffectTreeViewModels)
            {
                PixelMapElementViewModel viewModel = this.FindViewModel(treeViewModel, infoObject);
                if (viewModel != null)
                {
                    return viewModel;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the view model in the tree view model passed in.
        /// </summary>
        /// <param name="startModel">The start model.</param>
        /// <param name="infoObject">The info object.</param>
        /// <returns>
        /// The <see cref="PixelMapElementViewModel"/> associated with the <see cref="EffectInfoBase"/> passed in or <c>null</c>.
        /// </returns>
        private PixelMapElementViewModel FindViewModel(PixelMapElementViewModel startModel, EffectInfoBase infoObject)
        {
            if (startModel.Source == infoObject)
            {
                return startModel;
            }

            foreach (PixelMapElementViewModel child in startModel.Children)
            {
                PixelMapElementViewModel viewModel = this.FindViewModel(child, infoObject);
                if (viewModel != null)
                {
                    return viewModel;
                }
            }

            return null;
        }

        /// <summary>
        /// Selects the element.
        /// </summary>
        /// <param name="selectedElement">The element to select</param>
        private void SelectElement(PixelMapElementViewModel selectedElement)
        {
            this.SelectElements(Enumerable.Repeat(selectedElement, 1));
        }

        /// <summary>
        /// Selects a collection of elements.
        /// </summary>
        /// <param name="selectedElements">The elements to select.</param>
        private void SelectElements(IEnumerable<PixelMapElementViewModel> selectedElements)
        {
            // Reselecting exactly the current set in the same order returns early, so tab,
            // previews and properties are not rebuilt. Example: tapping the only selected item
            // again does nothing.
            if (selectedElements.SequenceEqual(this.selectedItems))
            {
                return;
            }

            // The selection is replaced unless add-select is on and this is not the first
            // selection since it was turned on. Holding Ctrl keeps the current selection in either
            // case.
            if (!this.AddSelect || this.nextSelectionIsSolo)
            {
                if ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                {
                    foreach (var item in this.selectedItems)
                    {
                        item.Selected = false;
                        item.DisplayPropertiesInvalidated -= this.oldSelectedItem_DisplayPropertiesInvalidated;
                    }

                    this.selectedItems.Clear();
                    this.UpdateItemSelected();
                }
            }

            // Cleared after every call, so only the first selection after AddSelect becomes true
            // replaces the selection; later ones add to it.
            this.nextSelectionIsSolo = false;

            // Despite its name, this ends as the last non-null element in the sequence, and the
            // add pane tab follows that element.
            PixelMapElementViewModel firstSelection = null;
            foreach (var selectedItem in selectedElements)
            {
                // Null entries are skipped. A sequence holding only null, such as the parent of a
                // root item, just clears the selection when it is replaced.
                if (selectedItem != null)
                {
                    firstSelection = selectedItem;
                    selectedItem.Selected = true;
                    selectedItem.IsExpanded = true;
                    this.selectedItems.Add(selectedItem);
                    selectedItem.DisplayPropertiesInvalidated += this.oldSelectedItem_DisplayPropertiesInvalidated;
                }
            }

            if (firstSelection != null)
            {
                this.UpdateItemSelected();

                if (firstSelection.Source is EffectInfo || firstSelection.Source is LayerInfo)
                {
                    this.AddPaneTabIndex = (int)AddPaneTabs.Elements;
                }
                else if (firstSelection.Source is ElementInfo)
                {
                    this.AddPaneTabIndex = (int)AddPaneTabs.Animations;
                }
                else if (firstSelection.Source is ShapeInfo || firstSelection.Source is KeyFrameInfo)
                {
                    this.AddPaneTabIndex = (int)AddPaneTabs.Effects;
                }
            }
            else
            {
                // With nothing selected, the tab falls back to index 0, the Effects tab. A
                // selected type that matches none of the branches keeps the current tab.
                this.AddPaneTabIndex = 0;
            }

            this.UpdatePreviews();
            this.UpdateSelectedProperties();
            this.UpdateSelectedItems();

            // Makes WPF re-query CanExecute so the move order commands reflect the new selection.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Executed when properties changed.
        /// This is unusual, but at this point we have to refresh the properties panel anyway
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void oldSelectedItem_DisplayPropertiesInvalidated(object sender, EventArgs e)
        {
            // When raised off the control's thread, the panel refresh is queued with BeginInvoke.
            if (this.Dispatcher.CheckAccess())
            {
                this.UpdateSelectedProperties();
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Weltezo.Menus.VoidHandler(this.UpdateSelectedProperties));
            }
        }

        // Summary:
        //     Property for selected items
        public ObservableCollection<object> SelectedItems
        {
            get
            {
                return (ObservableCollection<object>)this.GetValue(EffectEditor.SelectedItemsProperty);
            }
            set
            {
                this.SetValue(EffectEditor.SelectedItemsProperty, value);
            }
        }

        private void UpdateSelectedItems()
        {
            if (this.selectedItems.Count == 0)
            {
                // An empty selection clears the existing collection in place. Otherwise a new
                // collection of the selected Source objects replaces it.
                this.SelectedItems.Clear();
            }
            else
            {
                this.SelectedItems = new ObservableCollection<object>(this.selectedItems.Select(m => m.Source));
            }
        }

        /// <summary>
        /// Updates the preview view models to match the current model contents.
        /// </summary>
        private void UpdatePreviews()
        {
            List<PixelMapElementViewModel> speedModels = this.EffectTreeViewModels
                                                             .OfType<KeyFrameShapeViewModel>()
                                                             .Where(m => m.IsExpanded)
                                                             .SelectMany(m => m.Children)
                                                             .ToList();
            // Holds the speed of the slowest shown layer, meaning the smallest Speed among the
            // children of expanded keyframe shapes. 30 is used when there are none, or when that
            // minimum is zero or below.
            double slowestSpeed = 30;
            if (speedModels.Count > 0)
            {
                // Each child's Source must be a ShapeInfo; the cast throws otherwise.
                slowestSpeed = speedModels.Select(r => ((ShapeInfo)r.Source).Speed).Min();
            }

            if (slowestSpeed <= 0)
            {
                slowestSpeed = 30;
            }

            bool showTransportControls = false;

            // Previews are keyed by type id. Expanded keyframe and super shapes contribute their
            // layers; other expanded items contribute themselves.
            PreviewViewModels.SyncModels(
                this.EffectTreeViewModels
                    .Where(m => m.IsExpanded)
                    .SelectMany(this.GetLayersFromKeyFrameShape),
                item => item.EffectSource.TypeId,
                model => model.TypeId,
                typeId => CreatePreviewModel(typeId),
                (info, model) =>
                {
                    model.ElementViewModel = info as PixelMapElementViewModel;
                    if (model is KeyFrameShapePreviewViewModel)
                    {
                        showTransportControls = true;
                        var keyFrameModel = (KeyFrameShapePreviewViewModel)model;
                        var thisSpeed = ((ShapeInfo)keyFrameModel.Info).Speed;
                        double scale = 1;
                        if (thisSpeed > 0)
                        {
                            // Scales each preview relative to the slowest layer. Example: slowest
                            // 10 and this layer 40 gives 0.25. A zero or negative own speed keeps
                            // a scale of 1.
                            scale = slowestSpeed / thisSpeed;
                        }

                        // Scales of 0.01 or less fall back to 1. Example: slowest 0.1 against 20
                        // gives 0.005, which is shown at 1.
                        if (scale > 0.01)
                        {
                            keyFrameModel.Scale = scale;
                        }
                        else
                        {
                            keyFrameModel.Scale = 1;
                        }
                    }
                });

            // Read after SyncModels returns, so this is true only if at least one keyframe shape
            // preview was updated during that call.
            this.ShowTransportControls = showTransportControls;
        }

        private IEnumerable<IEffectEditorTreeItemViewModel> GetLayersFromKeyFrameShape(IEffectEditorTreeItemViewModel arg)
        {
            if (arg.EffectSource != null)
            {
                if (arg.EffectSource.TypeId == "KeyShape" ||
                    arg.EffectSource.TypeId == "SuperShape")
                {
                    // Keyframe and super shape roots are replaced by their layers, so each layer
                    // gets its own preview and transport scale.
                    return ((KeyFrameShapeViewModel)arg).Children.Cast<IEffectEditorTreeItemViewModel>();
                }
            }

            return arg.ToEnumerable();
        }

        /// <summary>
        /// Creates a new preview view model based on the passed in type id.
        /// </summary>
        /// <param name="typeId">The type id of the item the preview view model will be created for.</param>
        /// <returns>The preview view model.</returns>
        /// <exception cref="NotImplementedException">Exception thrown if passed in type is not supported.</exception>
        private PreviewViewModel CreatePreviewModel(string typeId)
        {
            switch (typeId)
            {
                case "Effect":
                    return new PixelMapEffectPreviewViewModel() { IconController = this.IconController, Groups = this.Groups, Fixtures = this.Fixtures };
                case "KeyShape":
                    return new KeyFrameShapePreviewViewModel(this);
                default:
                    // Only "Effect" and "KeyShape" have previews; any other type id that reaches
                    // the sync throws.
                    throw new NotImplementedException(string.Format("Request for preview for unkown model type {0}", typeId));
            }
        }

        /// <summary>
        /// Updates the item selected flag
        /// </summary>
        private void UpdateItemSelected()
        {
            // True only when something other than a layer is selected; a selection of layers only
            // leaves it false.
            this.ItemSelected = this.selectedItems.Count > 0 && this.selectedItems.Any(m => !(m.Source is LayerInfo));
        }

        /// <summary>
        /// Deselects the element.
        /// </summary>
        /// <param name="element">The element.</param>
        private void DeSelectElement(PixelMapElementViewModel element)
        {
            this.selectedItems.Remove(element);
            this.UpdateItemSelected();

            element.Selected = false;
            this.UpdateSelectedProperties();
            this.UpdateSelectedItems();

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Determines whether any of the children of the item are selected.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns><c>true</c> if any child is selected.</returns>
        private bool IsAnyChildSelected(PixelMapElementViewModel item)
        {
            // The item itself counts as well as its descendants.
            if (item.Selected)
            {
                return true;
            }

            foreach (PixelMapElementViewModel child in item.Children)
            {
                if (this.IsAnyChildSelected(child))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the root of the tree view an element belongs to.
        /// </summary>
        /// <param name="selectedElement">The selected element.</param>
        /// <returns>The root view model of the tree, or <c>null</c>.</returns>
        private static PixelMapElementViewModel FindTreeRoot(PixelMapElementViewModel selectedElement)
        {
            PixelMapElementViewModel current = selectedElement;
            // Returns null when no ancestor is an effect or keyframe shape view model.
            while (!(current is EffectViewModel) && !(current is KeyFrameShapeViewModel) && current != null)
            {
                current = current.Parent;
            }

            return current;
        }

        /// <summary>
        /// Invokes any updates necessary when our properties change.
        /// </summary>
        [MenuAction("UpdateProperties", typeof(VoidHandler))]
        public void UpdateProperties()
        {
            // Menu actions may arrive on another thread; the refresh is then queued on the
            // dispatcher.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Weltezo.Menus.VoidHandler(UpdateProperties));
            }
            else
            {
                this.UpdateSelectedProperties();
            }
        }

        /// <summary>
        /// Updates the properties. Merging and ordering all the element property view models
        /// </summary>
        private void UpdateSelectedProperties()
        {
            var props = new Dictionary<string, ElementPropertyViewModel>();

            foreach (PixelMapElementViewModel item in this.EffectTreeViewModels)
            {
                this.AddProperties(item, props);
            }

            var values = props.Values.ToList();
            // Sorted before wheels are assigned, so wheel allocation follows display order.
            values.Sort((a, b) => a.CompareTo(b));

            ElementPropertyViewModel.AssignWheels(values, this.NumberOfWheels);
            // The old view models are disposed before the new collection replaces them.
            this.ClearSelectedElementPropertyViewModels();
            this.SelectedElementsProperties = new ObservableCollection<ElementPropertyViewModel>(values);
        }

        /// <summary>
        /// Disposes of and clears the <see cref="SelectedElementsProperties"/> collection.
        /// </summary>
        private void ClearSelectedElementPropertyViewModels()
        {
            if (this.SelectedElementsProperties != null)
            {
                foreach (var item in this.SelectedElementsProperties)
                {
                    item.Dispose();
                }

                this.SelectedElementsProperties.Clear();
            }
        }

        /// <summary>
        /// Starts the text edit.
        /// </summary>
        /// <param name="property">The property.</param>
        private void StartTextEdit(string property)
        {
            // Finds the first merged property bound to the id. When there is no such property
            // nothing happens.
            ElementPropertyViewModel propertyViewModel = this.SelectedElementsProperties.FirstOrDefault(m => m.BoundPropertyIds.Contains(property));
            if (propertyViewModel != null)
            {
                this.ContextExecutor.FireEvent(
                    "BeginEdit.MenuProperty",
                    new ActionParameter("StartAction", new Action(() =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            propertyViewModel.HasTextFocus = true;
                        }));
                    })),
                    new ActionParameter("FinishAction", new Action(() =>
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            foreach (var mprop in this.SelectedElementsProperties)
                            {
                                mprop.ActiveOnWheels = false;
                                mprop.HasTextFocus = false;
                            }
                        }));
                    })),
                    new ActionParameter("SourceProperty", propertyViewModel.ContextElement.Properties[0]));
            }
        }

        /// <summary>
        /// Sets the pixel map viewer to the new value
        /// </summary>
        /// <param name="viewerType">The viewer type as a string.</param>
        [MenuAction("SetPixelMapViewer", canBeLastEvent: true)]
        public void SetPixelMapViewer(string viewerType)
        {
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
            // not a PixelMapDisplayMode member.
            var newValue = Enum.Parse(typeof(PixelMapDisplayMode), viewerType);

            if ((PixelMapDisplayMode?)newValue != null)
            {
                this.PixelMapDisplay = (PixelMapDisplayMode)newValue;
            }
        }

        /// <summary>
        /// Changes the Icon of the selected ElementViewModel
        /// </summary>
        /// <param name="iconId">The icon id to change to.</param>
        [MenuAction("SetIcon", typeof(IntHandler))]
        public void SetIcon(int iconId)
        {
            if (this.Dispatcher.CheckAccess())
            {
                // Requires at least one picture property in the panel; First throws otherwise.
                // Calls from another thread return before the icon is set.
                this.SelectedElementsProperties.Where(v => v is ElementPicturePropertyViewModel).Select(m => m as ElementPicturePropertyViewModel).First().TitanId = iconId;
            }
            else
            {
                this.Dispatcher.BeginInvoke(new IntHandler(SetIcon), iconId);
            }
        }

        /// <summary>
        /// Add the properties of a given <see cref="PixelMapElementViewModel"/> to a dictionary of property views models.
        /// </summary>
        /// <param name="elementViewModel">The element view model.</param>
        /// <param name="propertyViewModels">The property view models.</param>
        private void AddProperties(PixelMapElementViewModel elementViewModel, Dictionary<string, ElementPropertyViewModel> propertyViewModels)
        {
            // Walks the whole tree and uses each node's Selected flag, not the selectedItems set.
            if (elementViewModel.Selected && elementViewModel.Source != null)
            {
                // Get source properties and remove all hidden ones
                var elementProperties = new Dictionary<string, KeyValuePair<EffectInfoBase, MenuProperty>>();
                foreach (var p in elementViewModel.GetSourceProperties().Where(p => p.Value.Visible != VisibilityMode.Hidden))
                {
                    // Property ids must be unique per element; Dictionary.Add throws on a
                    // duplicate.
                    elementProperties.Add(p.Value.Id, p);
                }

                this.MergeElementPropertyViewModels(elementViewModel, elementProperties, propertyViewModels);
            }

            foreach (var child in elementViewModel.Children)
            {
                this.AddProperties(child, propertyViewModels);
            }
        }

        /// <summary>
        /// Merges the element property view models to a dictionary of all merged property view models.
        /// </summary>
        /// <param name="elementViewModel">The element view model.</param>
        /// <param name="elementProperties">The element properties.</param>
        /// <param name="mergedPropertyViewModels">The merged property view models.</param>
        private void MergeElementPropertyViewModels(
            PixelMapElementViewModel elementViewModel,
            Dictionary<string, KeyValuePair<EffectInfoBase, MenuProperty>> elementProperties,
            Dictionary<string, ElementPropertyViewModel> mergedPropertyViewModels)
        {
            // Try to combine R, G and B into single Colour property
            this.TryBindColourPickerModel(elementViewModel, elementProperties, mergedPropertyViewModels);

            // Try to combine FontFamily and FontStyle into single property
            this.TryBindFontPickerModel(elementViewModel, elementProperties, mergedPropertyViewModels);

            // Bind special types that we need to add extra info to for the visualisation
            this.TryBindPropertyModel<ElementRotatePropertyViewModel>("Angle", elementViewModel, elementProperties, mergedPropertyViewModels);
            this.TryBindPropertyModel<ElementLogDoublePropertyViewModel>("SpawnRate", elementViewModel, elementProperties, mergedPropertyViewModels);
            this.TryBindPropertyModel<ElementPicturePropertyViewModel>("TitanId", elementViewModel, elementProperties, mergedPropertyViewModels);
            this.TryBindPropertyModel<ElementGradientFillSpreadPropertyViewModel>("SpreadMode", elementViewModel, elementProperties, mergedPropertyViewModels);
            // RunCycles and SpawnCycles share a view model type but are keyed separately, so each
            // gets its own entry.
            this.TryBindPropertyModel<ElementRunTimePropertyViewModel>("RunCycles", elementViewModel, elementProperties, mergedPropertyViewModels);
            this.TryBindPropertyModel<ElementRunTimePropertyViewModel>("SpawnCycles", elementViewModel, elementProperties, mergedPropertyViewModels);
            this.TryBindPropertyModel<ElementFillBehaviourPropertyViewModel>("FillBehaviour", elementViewModel, elementProperties, mergedPropertyViewModels);
            this.TryBindPropertyModel<ElementFillBehaviourPropertyViewModel>("GeneratorFillBehvaiour", elementViewModel, elementProperties, mergedPropertyViewModels);

            // Any properties that we have not yet bound
            foreach (KeyValuePair<string, KeyValuePair<EffectInfoBase, MenuProperty>> p in elementProperties)
            {
                ElementPropertyViewModel viewModel;

                ElementPropertyContainer propertyContainer = new ElementPropertyContainer
                {
                    Property = p.Value.Value,
                    WriteBackAction = this.CreateWriteBackAction(p.Value.Key)
                };

                // A property with the same id on several selected elements merges into one view
                // model holding one container per element.
                if (mergedPropertyViewModels.TryGetValue(p.Key, out viewModel))
                {
                    viewModel.Add(propertyContainer);
                }
                else
                {
                    // Property types with no view model return null and are left out of the panel.
                    viewModel = ElementPropertyViewModel.GetPropertyViewModel(propertyContainer);
                    if (viewModel != null)
                    {
                        mergedPropertyViewModels.Add(p.Key, viewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Tries to bind the <see cref="ElementFontPropertyViewModel" /> from a collection of element properties.
        /// </summary>
        /// <param name="elementViewModel">The element view model.</param>
        /// <param name="elementProperties">The element properties.</param>
        /// <param name="mergedPropertyViewModels">The merged property view models.</param>
        private void TryBindFontPickerModel(
            PixelMapElementViewModel elementViewModel,
            Dictionary<string, KeyValuePair<EffectInfoBase, MenuProperty>> elementProperties,
            Dictionary<string, ElementPropertyViewModel> mergedPropertyViewModels)
        {
            if ((elementProperties.ContainsKey("FontFamily") && elementProperties.ContainsKey("FontStyle")))
            {
                ElementPropertyViewModel viewModel;
                // Write-back goes to the element that owns FontFamily.
                var item = new ElementFontPropertyContainer(elementProperties["FontFamily"].Value, elementProperties["FontStyle"].Value) { WriteBackAction = this.CreateWriteBackAction(elementProperties["FontFamily"].Key) };
                if (mergedPropertyViewModels.TryGetValue("FontPicker", out viewModel))
                {
                    viewModel.Add(item);
                }
                else
                {
                    viewModel = new ElementFontPropertyViewModel(item);
                    mergedPropertyViewModels.Add("FontPicker", viewModel);
                }

                // Removing the consumed ids stops the generic loop in
                // MergeElementPropertyViewModels from also creating separate family and style
                // entries.
                elementProperties.Remove("FontStyle");
                elementProperties.Remove("FontFamily");
            }
        }

        /// <summary>
        /// Tries to bind the <see cref="ElementColourPropertyViewModel" /> from a collection of element properties.
        /// </summary>
        /// <param name="elementViewModel">The element view model.</param>
        /// <param name="elementProperties">The element properties.</param>
        /// <param name="mergedPropertyViewModels">The merged property view models.</param>
        private void TryBindColourPickerModel(
            PixelMapElementViewModel elementViewModel,
            Dictionary<string, KeyValuePair<EffectInfoBase, MenuProperty>> elementProperties,
            Dictionary<string, ElementPropertyViewModel> mergedPropertyViewModels)
        {
            if ((elementProperties.ContainsKey("Red") && elementProperties.ContainsKey("Green") && elementProperties.ContainsKey("Blue")))
            {
                ElementPropertyViewModel viewModel;
                // Write-back goes to the element that owns Red.
                var item = new ElementColourPropertyContainer(elementProperties["Red"].Value, elementProperties["Green"].Value, elementProperties["Blue"].Value) { WriteBackAction = this.CreateWriteBackAction(elementProperties["Red"].Key) };
                if (mergedPropertyViewModels.TryGetValue("ColourPicker", out viewModel))
                {
                    viewModel.Add(item);
                }
                else
                {
                    viewModel = new ElementColourPropertyViewModel(item);
                    mergedPropertyViewModels.Add("ColourPicker", viewModel);
                }

                // Removing the three component ids stops the generic loop from also showing them
                // as separate values.
                elementProperties.Remove("Red");
                elementProperties.Remove("Green");
                elementProperties.Remove("Blue");
            }
        }

        /// <summary>
        /// Tries to bind the specific <see cref="ElementPropertyViewModel" /> from a collection of property values.
        /// </summary>
        /// <typeparam name="TModel">The type of the model to bind to.</typeparam>
        /// <param name="id">The identifier.</param>
        /// <param name="elementViewModel">The element view model.</param>
        /// <param name="thisElementProperties">The element properties.</param>
        /// <param name="propertyViewModels">The merged property view models.</param>
        private void TryBindPropertyModel<TModel>(string id, PixelMapElementViewModel elementViewModel, Dictionary<string, KeyValuePair<EffectInfoBase, MenuProperty>> thisElementProperties, Dictionary<string, ElementPropertyViewModel> propertyViewModels)
            where TModel : ElementPropertyViewModel
        {
            KeyValuePair<EffectInfoBase, MenuProperty> value;
            if (thisElementProperties.TryGetValue(id, out value))
            {
                ElementPropertyViewModel viewModel;
                ElementPropertyContainer propertyContainer = new ElementPropertyContainer
                {
                    Property = value.Value,
                    WriteBackAction = this.CreateWriteBackAction(value.Key)
                };

                if (propertyViewModels.TryGetValue(id, out viewModel))
                {
                    viewModel.Add(propertyContainer);
                }
                else
                {
                    // TModel needs a public constructor taking a sequence of
                    // ElementPropertyContainer; Activator throws MissingMethodException otherwise.
                    viewModel = (ElementPropertyViewModel)Activator.CreateInstance(typeof(TModel), Enumerable.Repeat(propertyContainer, 1));
                    propertyViewModels.Add(id, viewModel);
                }

                // Removed so the generic loop does not bind the same property a second time.
                thisElementProperties.Remove(id);
            }
        }

        /// <summary>
        /// Create a write back action corresponding to the element being edited.
        /// </summary>
        /// <param name="element">The element to edit.</param>
        /// <returns>A method that will set the property values.</returns>
        private Action<Dictionary<string, object>> CreateWriteBackAction(EffectInfoBase element)
        {
            // After each write-back, add-select is reset on the control's thread; the reset is
            // queued rather than waited for.
            return WriteBackEventFactory.CreateWriteBackAction(element, this.ContextExecutor, () => this.Dispatcher.BeginInvoke(new Action(() => { this.AddSelect = false; })));
        }

        /// <summary>
        /// Gets the parent effect of the tree item being edited.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <returns>The effect info object that is the root of the tree.</returns>
        private EffectInfo GetEffectInfo(PixelMapElementViewModel info)
        {
            // Walks up the parents and returns null when no ancestor holds an EffectInfo.
            if (info == null)
            {
                return null;
            }

            if (info.Source is EffectInfo)
            {
                return (EffectInfo)info.Source;
            }

            return this.GetEffectInfo(info.Parent);
        }

        /// <summary>
        /// Handles execution of a new item
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The arguments.</param>
        public void NewCommandExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            // Turned off so the elements created below replace the current selection when they are
            // selected.
            this.AddSelect = false;

            if ((string)args.Parameter == "Effect")
            {
                ContextExecutor.FireEvent("CreateEffect");
                this.AddPaneVisible = false;
            }
            else if ((string)args.Parameter == "KeyShape")
            {
                ContextExecutor.FireEvent("CreateKeyFrameShape");
                this.AddPaneVisible = false;
            }
            else if (this.selectedItems.Count > 0)
            {
                // One new object is made per selected item, of the type named by the command
                // parameter.
                List<EffectInfoBase> addedElements = new List<EffectInfoBase>();

                // for each one selected, create the effect item and add it to the source list
                foreach (PixelMapElementViewModel item in this.selectedItems)
                {
                    var newObject = EffectInfoFactory.CreateInfoObject((string)args.Parameter);
                    addedElements.Add(newObject);

                    if (newObject is LayerInfo)
                    {
                        if (item.Source is EffectInfo)
                        {
                            this.ContextExecutor.FireEvent("AddLayer", new ActionParameter("effectId", item.Source.Id));
                        }

                        if (item.Source is SuperShapeInfo)
                        {
                            this.ContextExecutor.FireEvent("KeyFrameShape.AddLayer", new ActionParameter("shapeId", item.Source.Path.RootId));
                            // A keyframe shape layer is added at most once per command: the first
                            // shape-related item fires the event and ends the loop.
                            break;
                        }
                        else if (item.Source is KeyFrameShapeInfo)
                        {
                            // A shape with no parent ends the loop without adding a layer.
                            if (item.Parent == null)
                            {
                                break;
                            }

                            this.ContextExecutor.FireEvent("KeyFrameShape.AddLayer", new ActionParameter("shapeId", item.Parent.Source.Path.RootId));
                            break;
                        }
                        else if (item.Source is KeyFrameInfo)
                        {
                            if (item.Parent == null || item.Parent.Parent == null)
                            {
                                break;
                            }

                            this.ContextExecutor.FireEvent("KeyFrameShape.AddLayer", new ActionParameter("shapeId", item.Parent.Parent.Source.Path.RootId));
                            break;
                        }
                    }
                    else if (newObject is EffectVisualInfo)
                    {
                        EffectInfo effectInfo = this.GetEffectInfo(item);
                        if (effectInfo != null && !((ElementInfo)effectInfo).Animations.Any(x => x.TypeId == newObject.TypeId))
                        {
                            this.ContextExecutor.FireEvent("AddEffectAnimation", new ActionParameter("effectId", effectInfo.Id), new ActionParameter("animationTypeId", (string)args.Parameter));
                            ((ElementInfo)effectInfo).AddAnimation((AnimationInfo)newObject);
                        }
                    }
                    else if (newObject is ElementInfo && item.Source is EffectInfo)
                    {
                        // An element added directly to an effect goes into its first layer; an
                        // effect with no layers gets nothing.
                        if (((EffectInfo)item.Source).Layers.Count > 0)
                        {
                            this.ContextExecutor.FireEvent("AddElement", new ActionParameter("effectId", item.Source.Id), new ActionParameter("layerId", ((EffectInfo)item.Source).Layers[0].Id), new ActionParameter("elementTypeId", (string)args.Parameter), new ActionParameter("element", (ElementInfo)newObject));
                            ((EffectInfo)item.Source).Layers[0].AddElement((ElementInfo)newObject);
                        }
                    }
                    else if (newObject is ElementInfo && item.Source is LayerInfo)
                    {
                        this.ContextExecutor.FireEvent("AddElement", new ActionParameter("effectId", item.Parent.Source.Id), new ActionParameter("layerId", ((LayerInfo)item.Source).Id), new ActionParameter("elementTypeId", (string)args.Parameter), new ActionParameter("element", (ElementInfo)newObject));
                        ((LayerInfo)item.Source).AddElement((ElementInfo)newObject);
                    }
                    else if (newObject is AnimationInfo && item.Source is ElementInfo)
                    {
                        this.ContextExecutor.FireEvent("AddElementAnimation", new ActionParameter("effectId", item.Parent.Parent.Source.Id), new ActionParameter("layerId", ((LayerInfo)item.Parent.Source).Id), new ActionParameter("elementId", ((ElementInfo)item.Source).Id), new ActionParameter("animationTypeId", (string)args.Parameter));
                        ((ElementInfo)item.Source).AddAnimation((AnimationInfo)newObject);
                    }
                    else if (newObject is AnimationInfo && item.Source is AnimationInfo && item.Parent.Source is ElementInfo)
                    {
                        var parent = item.Parent;
                        this.ContextExecutor.FireEvent("AddElementAnimation", new ActionParameter("effectId", parent.Parent.Source.Id), new ActionParameter("layerId", ((LayerInfo)parent.Source).Id), new ActionParameter("elementId", ((ElementInfo)parent.Source).Id), new ActionParameter("animationTypeId", (string)args.Parameter));
                        ((ElementInfo)parent.Source).AddAnimation((AnimationInfo)newObject);
                    }
                    else if (newObject is ElementInfo && item.Source is ElementInfo && item.Parent.Source is LayerInfo)
                    {
                        this.ContextExecutor.FireEvent("AddElement", new ActionParameter("effectId", item.Parent.Parent.Source.Id), new ActionParameter("layerId", item.Parent.Source.Id), new ActionParameter("elementTypeId", (string)args.Parameter), new ActionParameter("element", (ElementInfo)newObject));
                        ((LayerInfo)item.Parent.Source).AddElement((ElementInfo)newObject);
                    }
                }

                // Objects with no view model in the tree are skipped by SelectElements.
                this.SelectElements(addedElements);
            }

            this.AddPaneVisible = false;

            // A new text element opens text entry at once when the merged properties already
            // contain DisplayText; otherwise StartTextEdit does nothing.
            if ((string)args.Parameter == "Text")
            {
                this.StartTextEdit("DisplayText");
            }
        }

        /// <summary>
        /// Copy command handler
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The arguments.</param>
        public void CopyCommandExecuted(object sender, ExecutedRoutedEventArgs args)
        {
        }

        /// <summary>
        /// Close command handler
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The arguments.</param>
        public void CloseCommandExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            // Only the "CloseAddPane" parameter is handled here; other Close commands keep
            // routing.
            if ((string)args.Parameter == "CloseAddPane")
            {
                this.AddPaneVisible = false;
                args.Handled = true;
            }
        }

        /// <summary>
        /// Handles execution of a delete command
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The arguments.</param>
        public void DeleteCommandExecuted(object sender, ExecutedRoutedEventArgs args)
        {
            // Turned off so each parent selection below replaces rather than adds, unless Ctrl is
            // held; the loop ends with the parent of the last item selected.
            this.AddSelect = false;

            // Iterates a copy, because SelectElement below replaces the selection during the loop.
            foreach (var item in this.selectedItems.ToList())
            {
                if (item.Source is EffectInfo)
                {
                    this.ContextExecutor.FireEvent("DeleteEffect", new ActionParameter("effectId", item.Source.Id));
                }
                else if (item.Source is LayerInfo)
                {
                }
                else if (item.Source is ElementInfo)
                {
                    LayerInfo layerInfo = (LayerInfo)item.Parent.Source;

                    this.ContextExecutor.FireEvent("DeleteElement", new ActionParameter("effectId", item.Parent.Parent.Source.Id), new ActionParameter("layerId", ((LayerInfo)item.Parent.Source).Id), new ActionParameter("elementId", ((ElementInfo)item.Source).Id));
                    layerInfo.DeleteElement(item.Source.Id);
                }
                else if (item.Source is EffectVisualInfo && item.Parent.Source is EffectInfo)
                {
                    this.ContextExecutor.FireEvent("DeleteEffectAnimation", new ActionParameter("effectId", item.Parent.Source.Id), new ActionParameter("animationId", item.Source.Id));
                    ((ElementInfo)item.Parent.Source).DeleteAnimation(item.Source.Id);
                }
                else if (item.Source is AnimationInfo && item.Parent.Source is ElementInfo)
                {
                    this.ContextExecutor.FireEvent("DeleteElementAnimation", new ActionParameter("effectId", item.Parent.Parent.Parent.Source.Id), new ActionParameter("layerId", item.Parent.Parent.Source.Id), new ActionParameter("elementId", item.Parent.Source.Id), new ActionParameter("animationId", item.Source.Id));
                    ((ElementInfo)item.Parent.Source).DeleteAnimation(item.Source.Id);
                }
                else if (item.Source is ShapeInfo)
                {
                    this.ContextExecutor.FireEvent("DeleteKeyFrameShape", new ActionParameter("keyShapeId", item.Source.Id));
                }
                else if (item.Source is KeyFrameInfo)
                {
                    this.ContextExecutor.FireEvent("DeleteKeyFrame", new ActionParameter("shapeId", item.Parent.Source.Id), new ActionParameter("keyFrameId", item.Source.Id));
                }

                // A root item has no parent, and selecting null clears the selection.
                this.SelectElement(item.Parent);
            }
        }

        /// <summary>
        /// Plays the key frame shapes in this editor.
        /// </summary>
        private void PlayCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The ids come from the selection, or from all root super shapes when nothing is
            // selected.
            ContextExecutor.FireEvent("PlayKeyFrameShape", new ActionParameter("effectIds", this.GetSelectedKeyFrameShapeIds()));
        }

        /// <summary>
        /// Pauses the key frame shapes in this editor.
        /// </summary>
        private void PauseCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ContextExecutor.FireEvent("PauseKeyFrameShape", new ActionParameter("effectIds", this.GetSelectedKeyFrameShapeIds()));
        }

        /// <summary>
        /// Sets the key frame shapes in this editor playing from their start.
        /// </summary>
        private void PreviousTrackCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ContextExecutor.FireEvent("RestartKeyFrameShape", new ActionParameter("effectIds", this.GetSelectedKeyFrameShapeIds()));

            // Tear down the transport control preview viewmodels to resync them with the player functions.
            this.PreviewViewModels.DisposeAndClear();
            this.UpdatePreviews();
        }

        /// <summary>
        /// Gets the selected key frame shape ids, or the ids of all super shapes if nothing is selected.
        /// </summary>
        /// <returns>The selected key frame shapes.</returns>
        private IEnumerable<int> GetSelectedKeyFrameShapeIds()
        {
            // A set, so several selected items in one shape yield its id once.
            var selectedShapeIds = new HashSet<int>();

            if (this.selectedItems.Count > 0)
            {
                foreach (var item in this.selectedItems)
                {
                    EffectPath itemPath = item.Source.Path;
                    // Only items whose path starts at a keyframe or super shape count. The loop
                    // pops path heads until it reaches the shape entry and takes its id.
                    if (itemPath.RootType == SuperShapeInfo.TypeIdentifier.TypeId || itemPath.RootType == KeyFrameShapeInfo.TypeIdentifier.TypeId)
                    {
                        bool foundRoot = false;
                        while (!foundRoot && itemPath.Count > 0)
                        {
                            if (itemPath.HeadType == SuperShapeInfo.TypeIdentifier.TypeId || itemPath.HeadType == KeyFrameShapeInfo.TypeIdentifier.TypeId)
                            {
                                selectedShapeIds.Add(itemPath.HeadId);
                                foundRoot = true;
                            }
                            else
                            {
                                itemPath = itemPath.PopHead();
                            }
                        }
                    }
                }
            }
            else
            {
                // With nothing selected, only root super shapes are returned, not plain keyframe
                // shapes. The query is lazy and reads EffectTreeViewModels when it is enumerated,
                // not here.
                return this.EffectTreeViewModels.Select(item => item.EffectSource).OfType<SuperShapeInfo>().Select(info => info.Id);
            }

            return selectedShapeIds;
        }

        /// <summary>
        /// The preview view models shown for the expanded tree items.
        /// </summary>
        public ObservableCollection<PreviewViewModel> PreviewViewModels
        {
            get { return (ObservableCollection<PreviewViewModel>)this.GetValue(PreviewViewModelsProperty); }
            set { this.SetValue(PreviewViewModelsProperty, value); }
        }

        /// <summary>
        /// Store whether or not we are showing transport controls.
        /// </summary>
        public bool ShowTransportControls
        {
            get { return (bool)this.GetValue(ShowTransportControlsProperty); }
            set { this.SetValue(ShowTransportControlsProperty, value); }
        }

        /// <summary>
        /// The values in the Effect Tree
        /// </summary>
        internal ObservableCollection<IEffectEditorTreeItemViewModel> EffectTreeViewModels
        {
            get { return (ObservableCollection<IEffectEditorTreeItemViewModel>)this.GetValue(EffectTreeViewModelsProperty); }
            set { this.SetValue(EffectTreeViewModelsProperty, value); }
        }

        /// <summary>
        /// The unique properties of the current selected elements
        /// </summary>
        public ObservableCollection<ElementPropertyViewModel> SelectedElementsProperties
        {
            get { return (ObservableCollection<ElementPropertyViewModel>)this.GetValue(SelectedElementsPropertiesProperty); }
            set { this.SetValue(SelectedElementsPropertiesProperty, value); }
        }

        /// <summary>
        /// Property for whether to show the add pane or not
        /// </summary>
        public bool AddPaneVisible
        {
            get
            {
                return (bool)this.GetValue(AddPaneVisibleProperty);
            }

            set
            {
                this.SetValue(AddPaneVisibleProperty, value);
            }
        }

        /// <summary>
        /// Property for setting which tab of the add pane to start with
        /// </summary>
        public int AddPaneTabIndex
        {
            get
            {
                return (int)GetValue(AddPaneTabIndexProperty);
            }

            set
            {
               SetValue(AddPaneTabIndexProperty, value);
            }
        }

        /// <summary>
        /// An enumeration of available tab indexes in the AddPane.
        /// </summary>
        protected enum AddPaneTabs
        {
            /// <summary>
            /// The effects tab index.
            /// </summary>
            Effects = 0,

            /// <summary>
            /// the elements tab index.
            /// </summary>
            Elements = 1,

            /// <summary>
            /// The animations tab index.
            /// </summary>
            Animations = 2
        }

        /// <summary>
        /// Updates content of the control when properties change.
        /// </summary>
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();

            if (this.Properties != null)
            {
                // Properties may change off the UI thread, in which case the update is queued on
                // the dispatcher.
                if (this.Dispatcher.CheckAccess())
                {
                    this.PropertiesChanged();
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new VoidHandler(PropertiesChanged));
                }
            }
        }

        /// <summary>
        /// Updates impacted values when properties change.
        /// </summary>
        private void PropertiesChanged()
        {
            if (this.Properties != null)
            {
                ActionParameter param;

                if (this.Properties.TryGetValue("WheelAllocation", out param))
                {
                    // Every key is optional, and a value that is present must be of the cast type
                    // or the cast throws. A changed wheel count rebuilds the tree so each item
                    // gets the new count.
                    this.NumberOfWheels = (int)param.Value;
                }

                if (this.Properties.TryGetValue("GroupController", out param))
                {
                    this.Groups = (GroupController)param.Value;
                }

                if (this.Properties.TryGetValue("FixtureController", out param))
                {
                    this.Fixtures = (FixtureController)param.Value;
                }

                if (this.Properties.TryGetValue("IconController", out param))
                {
                    // Set before the editors below, because assigning an editor rebuilds the tree
                    // and passes IconController to each new item. Groups and Fixtures likewise
                    // feed preview models that are created later.
                    this.IconController = (IconController)param.Value;
                }

                if (this.Properties.TryGetValue("OverlayState", out param))
                {
                    this.OverlayState = (FixtureOverlay)param.Value;
                }

                if (this.Properties.TryGetValue("PixelMapEditor", out param))
                {
                    this.Editor = (PixelMapEditor)param.Value;
                }

                if (this.Properties.TryGetValue("KeyEditor", out param))
                {
                    this.KeyFrameEditor = (KeyFrameShapeEditor)param.Value;
                }

                if (this.Properties.TryGetValue("TitanSurfaceController", out param))
                {
                    this.TitanSurfaces = (TitanSurfaceController)param.Value;
                }
            }
        }

        /// <summary>
        /// Property for setting the overlay state of the view controller
        /// </summary>
        public FixtureOverlay OverlayState
        {
            get
            {
                return (FixtureOverlay)GetValue(OverlayStateProperty);
            }

            set
            {
                this.SetValue(OverlayStateProperty, value);
            }
        }

        /// <summary>
        /// Property for setting the pixel map view mode.
        /// </summary>
        public PixelMapDisplayMode PixelMapDisplay
        {
            get
            {
                return (PixelMapDisplayMode)GetValue(PixelMapDisplayProperty);
            }

            set
            {
                this.SetValue(PixelMapDisplayProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="GroupController"/> object.
        /// </summary>
        public GroupController Groups { get; set; }

        /// <summary>
        /// Number of wheels for the current display
        /// </summary>
        private int NumberOfWheels
        {
            get { return this.numberOfWheels; }
            set
            {
                // Only a real change rebuilds the tree.
                if (this.numberOfWheels != value)
                {
                    this.numberOfWheels = value;
                    this.OnProgrammerEffectsChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="FixtureController"/> object.
        /// </summary>
        public FixtureController Fixtures
        {
            get
            {
                return this.fixtures;
            }

            set
            {
                if (this.fixtures != value)
                {
                    this.fixtures = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="TitanSurfaceController"/> object.
        /// </summary>
        public TitanSurfaceController TitanSurfaces
        {
            get
            {
                return this.titanSurfaceController;
            }

            set
            {
                if (this.titanSurfaceController != value)
                {
                    // The handler moves from the old controller to the new one; assigning null, as
                    // Dispose does, only detaches.
                    if (this.titanSurfaceController != null)
                    {
                        this.titanSurfaceController.TitanSurfaceCountChanged -= this.OnTitanSurfaceCountChanged;
                    }

                    this.titanSurfaceController = value;

                    if (this.titanSurfaceController != null)
                    {
                        this.titanSurfaceController.TitanSurfaceCountChanged += this.OnTitanSurfaceCountChanged;
                    }

                    this.UpdateAvailableSurfaces();
                }
            }
        }

        /// <summary>
        /// Executed when the titan surface count changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnTitanSurfaceCountChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.UpdateAvailableSurfaces();
            }
            else
            {
                // Queued on the dispatcher when the count changes on another thread.
                this.Dispatcher.InvokeAsync(this.UpdateAvailableSurfaces);
            }
        }

        /// <summary>
        /// Updates the available surfaces based on what is in the <see cref="TitanSurfaceController"/>.
        /// </summary>
        private void UpdateAvailableSurfaces()
        {
            if (this.TitanSurfaces != null)
            {
                // Rebuilt as a new list so the dependency property change notifies bindings. When
                // no controller is set, the previous list stays.
                this.AvailableSurfaces = new List<Tuple<int, string>>(from i in this.TitanSurfaces.GetAllSurfaceHandles()
                                                                      select new Tuple<int, string>(i.TitanId, i.Description));
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="AvailableSurfaces"/> collection.
        /// </summary>
        public List<Tuple<int, string>> AvailableSurfaces
        {
            get { return (List<Tuple<int, string>>)this.GetValue(AvailableSurfacesProperty); }
            set { this.SetValue(AvailableSurfacesProperty, value); }
        }

        /// <summary>
        /// Property for icon controller for the home button in the tab control
        /// </summary>
        public IconController IconController
        {
            get
            {
                return (IconController)this.GetValue(IconControllerProperty);
            }

            set
            {
                this.SetValue(IconControllerProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="PixelMapEditor"/> object.
        /// </summary>
        public PixelMapEditor Editor
        {
            get
            {
                return this.controller;
            }

            set
            {
                if (this.controller != value)
                {
                    // The effects-changed handler moves from the old editor to the new one before
                    // the tree is rebuilt.
                    if (this.controller != null)
                    {
                        this.controller.ProgrammerEffectsChanged -= this.controller_ProgrammerEffectsChanged;
                    }

                    this.controller = value;

                    if (this.controller != null)
                    {
                        this.controller.ProgrammerEffectsChanged += this.controller_ProgrammerEffectsChanged;
                    }

                    this.OnProgrammerEffectsChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="KeyFrameShapeEditor"/> object.
        /// </summary>
        private KeyFrameShapeEditor KeyFrameEditor
        {
            get
            {
                return this.keyFrameEditor;
            }

            set
            {
                if (this.keyFrameEditor != value)
                {
                    // As for Editor: detach from the old editor, attach to the new one, then
                    // rebuild.
                    if (this.keyFrameEditor != null)
                    {
                        this.keyFrameEditor.ProgrammerEffectsChanged -= this.OnKeyFrameEditorProgrammerEffectsChanged;
                    }

                    this.keyFrameEditor = value;

                    if (this.keyFrameEditor != null)
                    {
                        this.keyFrameEditor.ProgrammerEffectsChanged += this.OnKeyFrameEditorProgrammerEffectsChanged;
                    }

                    this.OnProgrammerEffectsChanged();
                }
            }
        }

        /// <summary>
        /// Executed when programmer effects changed in the <see cref="KeyFrameEditor"/>.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnKeyFrameEditorProgrammerEffectsChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.OnProgrammerEffectsChanged();
            }
            else
            {
                this.Dispatcher.BeginInvoke(new VoidHandler(OnProgrammerEffectsChanged));
            }
        }

        /// <summary>
        /// Executed when programmer effects changed in the <see cref="Editor"/>
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void controller_ProgrammerEffectsChanged(object sender, EventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.OnProgrammerEffectsChanged();
            }
            else
            {
                this.Dispatcher.BeginInvoke(new VoidHandler(OnProgrammerEffectsChanged));
            }
        }

        /// <summary>
        /// Handles programmer effect changes from child editors.
        /// </summary>
        protected void OnProgrammerEffectsChanged()
        {
            // Does nothing until both editors and both effect lists are present, so the tree is
            // built only once PropertiesChanged has supplied both.
            if (this.Editor != null && this.KeyFrameEditor != null && this.KeyFrameEditor.ProgrammerEffects != null && this.Editor.ProgrammerEffects != null)
            {
                // Pixel map effects come first, then keyframe shapes, each ordered by TitanId.
                // Only shapes whose editor path has a single entry, the top-level shapes, get tree
                // items.
                List<Handle> allHandles = this.Editor.ProgrammerEffects.OrderBy(h => h.TitanId)
                                              .Cast<Handle>()
                                              .Concat(this.KeyFrameEditor.ProgrammerEffects.OrderBy(h => h.TitanId)
                                                                                           .Where(h => h.Info != null && h.Info.EffectEditorShapeInformation != null && h.Info.EffectEditorShapeInformation.Path.Count == 1)
                                                                                           .Cast<Handle>())
                                              .ToList();

                // Taken before the sync, so it holds only handles that had no tree item yet.
                List<Handle> addedHandles = allHandles.Except(this.EffectTreeViewModels.Select(m => m.Handle)).ToList();

                // Tree items are matched by the handle's VirtualXmlNodeName against the view
                // model's ReuseId. New items are created from that name by CreateTreeViewModel.
                this.EffectTreeViewModels.SyncTreeModels(
                    allHandles,
                    handle => handle.VirtualXmlNodeName,
                    viewModel => viewModel.ReuseId,
                    itemType => this.CreateTreeViewModel(itemType),
                    (handle, viewModel) =>
                    {
                        viewModel.Handle = handle;
                        viewModel.SetMenuSystem(this.ContextExecutor, this.IconController as WpfIconController, this.NumberOfWheels);
                    },
                    Enumerable.Repeat<Action<IEffectEditorTreeItemViewModel>>(
                        (viewModel) =>
                        {
                            // Removal detaches the preview handler attached in CreateTreeViewModel
                            // and deselects anything in the removed tree. It iterates a copy
                            // because DeSelectElement changes the set.
                            viewModel.PropertyChanged -= this.model_PropertyChanged;
                            var selectedItems = this.selectedItems.ToList();
                            foreach (var selected in selectedItems)
                            {
                                if (FindTreeRoot(selected) == viewModel)
                                {
                                    this.DeSelectElement(selected);
                                }
                            }
                        },
                        1));

                if (addedHandles.Count > 0)
                {
                    // If we added something new, and theres nothing selected or the last item selected is not our new item, then select our new item.
                    if (this.selectedItems.Count == 0 || ((IEffectEditorTreeItemViewModel)FindTreeRoot(this.selectedItems.First())).Handle != (Handle)addedHandles.Last())
                    {
                        IEffectEditorTreeItemViewModel item = this.EffectTreeViewModels.FirstOrDefault(m => m.Handle == (Handle)addedHandles.Last());
                        if (item != null)
                        {
                            this.SelectElement(item as PixelMapElementViewModel);
                        }
                    }
                }

                // Keeps something selected whenever the tree has items.
                if (this.selectedItems.Count == 0 && this.EffectTreeViewModels.Count > 0)
                {
                    this.SelectElement(this.EffectTreeViewModels.Last() as PixelMapElementViewModel);
                }

                // SelectElement already refreshes these when it selects something; this call
                // covers changes that select nothing.
                this.UpdatePreviews();
                this.UpdateSelectedProperties();
            }
        }

        /// <summary>
        /// Creates a new tree view model based on the passed in item type.
        /// </summary>
        /// <param name="itemType">The item type to create a tree item for.</param>
        /// <returns>The view model.</returns>
        /// <exception cref="ArgumentException">Exception thrown if the type is not supported.</exception>
        private IEffectEditorTreeItemViewModel CreateTreeViewModel(string itemType)
        {
            PixelMapElementViewModel model;
            switch (itemType)
            {
                // The names are handle VirtualXmlNodeName values; any other name throws.
                case "KeyFrameShapeHandle":
                    model = new KeyFrameShapeViewModel();
                    break;
                case "PixelMapEffectHandle":
                    model = new EffectViewModel();
                    break;
                default:
                    throw new ArgumentException("Requested the creation of an unknown type of effect item.", nameof(itemType));
            }

            // Detached again by the removal action in OnProgrammerEffectsChanged.
            model.PropertyChanged += this.model_PropertyChanged;
            return model as IEffectEditorTreeItemViewModel;
        }

        /// <summary>
        /// Handles any tree item property change events
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes that affect which previews exist, or their scale, trigger a rebuild.
            if (e.PropertyName == "Speed" || e.PropertyName == "IsExpanded" || e.PropertyName == "Children")
            {
                if (this.Dispatcher.CheckAccess())
                {
                    this.UpdatePreviews();
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new Action(this.UpdatePreviews));
                }
            }
        }

        /// <summary>
        /// Disposes of the control.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // Clearing these detaches the event handlers from the controllers. With Editor null,
            // the rebuild each setter triggers returns at once.
            this.Editor = null;
            // The setter disposes the current action provider.
            this.Provider = null;
            this.KeyFrameEditor = null;
            this.TitanSurfaces = null;
            this.ClearSelectedElementPropertyViewModels();
            this.PreviewViewModels.DisposeAndClear();
        }

        /// <summary>
        /// Handles a key frame drag event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="KeyFrameDragEventArgs"/> instance containing the event data.</param>
        private void KeyFrameDrag(object sender, KeyFrameDragEventArgs e)
        {
            var keyFrameView = e.OriginalSource as KeyFrameTimelineView;
            if (keyFrameView != null)
            {
                var shapePreviewModel = keyFrameView.DataContext as KeyFrameShapePreviewViewModel;
                if (shapePreviewModel != null && shapePreviewModel.Info is KeyFrameShapeInfo)
                {
                    // A mostly horizontal drag moves a start time; a mostly vertical one changes
                    // the transition's primary value.
                    if (Math.Abs(e.HorizontalChange) > Math.Abs(e.VerticalChange))
                    {
                        // Grabbing the right half of a frame moves the start of the adjacent frame
                        // instead.
                        KeyFrameInfo item = e.RightHalfGrab ? e.AdjacentItem : e.Item;
                        // The property is changed locally before the event carries the new value.
                        double newValue = SlidePropertyValue(e.HorizontalChange, item.StartTimeProperty);
                        var framePropertyCollection = new Dictionary<string, object>() { { item.StartTimeProperty.Id, newValue } };
                        this.ContextExecutor.FireEvent("KeyFramePropertiesChanged", new ActionParameter("itemPath", item.Path), new ActionParameter("properties", framePropertyCollection));
                    }
                    else
                    {
                        // Only transitions that expose a primary property can be dragged
                        // vertically.
                        var singleDoubleTransition = e.Item.Transition as IPrimaryPropertyInfo;
                        if (singleDoubleTransition != null)
                        {
                            var previewModel = singleDoubleTransition.PrimaryProperty as MenuProperty<double>;
                            double newValue = SlidePropertyValue(e.VerticalChange, previewModel);
                            var framePropertyCollection = new Dictionary<string, object>() { { previewModel.Id, newValue } };
                            this.ContextExecutor.FireEvent("KeyFramePropertiesChanged", new ActionParameter("itemPath", e.Item.Transition.Path), new ActionParameter("properties", framePropertyCollection));
                        }
                    }
                }
            }

            this.AddSelect = false;
            // The dragged frame becomes the whole selection unless Ctrl is held.
            this.SelectElement(e.Item);
        }

        /// <summary>
        /// Slides the <see cref="MenuProperty"/> within its min and max range and sets the value in the <see cref="MenuPropertyContainer"/> that holds it if it changed.
        /// </summary>
        /// <param name="delta">The delta to slide.</param>
        /// <param name="property">The property to slide.</param>
        /// <returns>The resultant value of the move.</returns>
        private static double SlidePropertyValue(double delta, MenuProperty<double> property)
        {
            // With a null property nothing is stored and 0 is returned.
            var result = 0d;
            if (property != null)
            {
                result = property.Value + delta;
                // The stored value is clamped to MinValue..MaxValue. Example: value 0.9, delta 0.3
                // and range 0 to 1 stores 1.
                property.SetValue(Math.Max(property.MinValue, Math.Min(property.MaxValue, result)), MenuPropertyAuthorCredentials.Owner);
            }

            return result;
        }

        /// <summary>
        /// Handles phase offset changes to all the key frame previews.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DragDeltaEventArgs"/> instance containing the event data.</param>
        private void KeyFrameTimelineDrag(object sender, DragDeltaEventArgs e)
        {
            // Thumb drag deltas from anywhere in the control bubble here; only those raised by a
            // timeline view are used.
            var timelineView = e.OriginalSource as KeyFrameTimelineView;
            if (timelineView != null)
            {
                var shapePreviewModel = timelineView.DataContext as KeyFrameShapePreviewViewModel;
                if (shapePreviewModel != null)
                {
                    var shapeInfo = shapePreviewModel.Info as KeyFrameShapeInfo;
                    if (shapeInfo != null)
                    {
                        this.AddSelect = false;

                        // One unit of horizontal change is a full turn, and dragging right lowers
                        // the offset. Example: a change of 0.1 gives -36 degrees.
                        double degreeChange = e.HorizontalChange * -360;
                        double newOffset = (shapeInfo.PhaseOffsetProperty.Value + degreeChange) % 360;
                        // C# % keeps the sign of the dividend, so negative results are lifted into
                        // 0..360. Example: offset 10 with a change of 0.1 gives -26, stored as
                        // 334.
                        if (newOffset < 0)
                        {
                            newOffset += 360;
                        }

                        var framePropertyCollection = new Dictionary<string, object>() { { "PhaseOffset", newOffset } };
                        this.ContextExecutor.FireEvent("KeyFramePropertiesChanged", new ActionParameter("itemPath", shapeInfo.Path), new ActionParameter("properties", framePropertyCollection));
                        // Besides firing the event, the value is stored locally so the next drag
                        // delta starts from the new offset.
                        shapeInfo.PhaseOffsetProperty.SetValue(newOffset, MenuPropertyAuthorCredentials.Owner);
                    }
                }
            }
        }
    }
}
