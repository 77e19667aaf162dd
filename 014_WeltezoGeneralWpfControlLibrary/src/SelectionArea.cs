/*
 * Implements a multi-selecting items panel whose items can be picked by click, Ctrl+click or by
 * dragging a lasso across them. A press on an item (reported through NotifyItemClicked) or on
 * empty space in Lasso mode captures the mouse, records StartPosition and shows the lasso adorner.
 * Each mouse move updates CurrentPosition and hit-tests LassoGeometry to preview the selection.
 * Release commits it, rebuilds OrderedSelectedItems and hides the adorner. Areas sharing a Scope
 * string use a static per-scope "focused area" record, so a plain click in one area can clear the
 * selection held by another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Weltezo.General.WpfControlLibrary
{
    /// <summary>
    /// Generates SelectionAreaItem containers and keeps selection through MultiSelector's
    /// SelectedItems, always changed inside Begin/EndUpdateSelectedItems batches.
    /// </summary>
    public sealed class SelectionArea : MultiSelector {
        //Scope: property key for the singleton FocusedArea dictionary.
        //SelectionType: Specifies the type of selection that this SelectionArea should make available.
        //UseScopedSelection: When true, the FocusedArea singleton is used to track selections across all SelectionArea in the same Scope.
        //LassoTemplate: The ControlTemplate used render the lasso selection visual tool.
        //LassoGeometry: The Geometry used to hit-test items and to size the Lasso visual.
        //LassoArrangeType: Whether the Lasso visual should be sized according to its Geometry or the clip boundary.
        //StartPosition: where the user left-clicked to begin the selection process.
        //CurrentPosition: the current MouseMove position during a selection attempt.

        public static readonly DependencyProperty SelectionTypeProperty;
        public static readonly DependencyProperty UseScopedSelectionProperty;
        public static readonly DependencyProperty ScopeProperty;
        public static readonly DependencyProperty LassoTemplateProperty;
        public static DependencyProperty LassoGeometryProperty;
        public static readonly DependencyProperty LassoArrangeTypeProperty;
        public static readonly DependencyProperty StartPositionProperty;
        public static readonly DependencyProperty CurrentPositionProperty;

        /// <summary>
        /// True from a press that started a drag until the matching left-button release;
        /// OnMouseMove and the release path do nothing while it is false.
        /// </summary>
        bool isMouseDown;
        /// <summary>
        /// Looked up in OnInitialized and looked up again lazily, since it can be null before the
        /// area is in a visual tree that has an adorner layer.
        /// </summary>
        AdornerLayer adornerLayer;
        /// <summary>
        /// Created once per area and removed and re-added to the adorner layer at the start of
        /// every drag, so it sits on top of the layer.
        /// </summary>
        TemplatedAdorner adorner;
        /// <summary>
        /// The area's descendant bounds expressed in adorner-layer coordinates, rebuilt on every
        /// size change and used as the adorner layer's clip during a drag; null until the first
        /// layout.
        /// </summary>
        RectangleGeometry clipGeometry;

        /// <summary>
        /// Static, so it is shared by all areas: an already-selected item pressed without Ctrl,
        /// whose other selected siblings are dropped on release unless a real lasso drag clears it
        /// first.
        /// </summary>
        static SelectionAreaItem clickedItem;
        /// <summary>
        /// Maps each Scope string to the area that last took a click or drag in that scope (null
        /// when none has), which is what the FocusedArea property reads and writes.
        /// </summary>
        static Dictionary<string, SelectionArea> focusedAreas;

        /// <summary>
        /// Selected data items in lasso-sweep order, rebuilt only by UpdateOrderedSelectedItems
        /// when a drag ends with at least one selected item.
        /// </summary>
        public List<object> OrderedSelectedItems = new List<object>();

        public SelectionArea() {
            ClipToBounds = true;
            // Negative infinity on both axes marks "no drag in progress", and the release handler
            // puts these values back.
            StartPosition = new Point(double.NegativeInfinity, double.NegativeInfinity);
            CurrentPosition = StartPosition;
            adorner = new TemplatedAdorner(this);
        }

        /// <summary>
        /// Registers the dependency properties and seeds the focus dictionary before any instance
        /// exists.
        /// </summary>
        static SelectionArea() {
            SelectionTypeProperty = DependencyProperty.Register("SelectionType", typeof(SelectionType), typeof(SelectionArea), new PropertyMetadata(SelectionType.Lasso));
            UseScopedSelectionProperty = DependencyProperty.Register("UseScopedSelection", typeof(bool), typeof(SelectionArea));
            // The default Scope is "Scope"; an area that keeps the default never raises
            // OnScopeChanged, so that key is added by hand below.
            ScopeProperty = DependencyProperty.Register("Scope", typeof(string), typeof(SelectionArea), new PropertyMetadata("Scope", OnScopeChanged));
            LassoTemplateProperty = DependencyProperty.Register("LassoTemplate", typeof(ControlTemplate), typeof(SelectionArea), new PropertyMetadata(OnLassoTemplateChanged));
            LassoGeometryProperty = DependencyProperty.Register("LassoGeometry", typeof(Geometry), typeof(SelectionArea), new PropertyMetadata(OnLassoGeometryChanged));
            LassoArrangeTypeProperty = DependencyProperty.Register("LassoArrangeType", typeof(LassoArrangeType), typeof(SelectionArea), new PropertyMetadata(OnLassoArrangeTypeChanged));
            StartPositionProperty = DependencyProperty.Register("StartPosition", typeof(Point), typeof(SelectionArea));
            CurrentPositionProperty = DependencyProperty.Register("CurrentPosition", typeof(Point), typeof(SelectionArea));
            focusedAreas = new Dictionary<string, SelectionArea>();
            // Without this entry, FocusedArea's indexer would throw KeyNotFoundException for areas
            // that never set Scope.
            focusedAreas.Add("Scope", null);
        }

        #region Public properties

        public SelectionType SelectionType {
            get { return (SelectionType)GetValue(SelectionTypeProperty); }
            set { SetValue(SelectionTypeProperty, value); }
        }

        public bool UseScopedSelection {
            get { return (bool)GetValue(UseScopedSelectionProperty); }
            set { SetValue(UseScopedSelectionProperty, value); }
        }

        public string Scope {
            get { return (string)GetValue(ScopeProperty); }
            set { SetValue(ScopeProperty, value); }
        }
        /// <summary>
        /// Adds any new scope key with no focused area yet, so later FocusedArea reads by that key
        /// succeed. Existing keys and their focused areas are left as they are.
        /// </summary>
        static void OnScopeChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) {
            var newKey = (string)e.NewValue;
            if (!focusedAreas.ContainsKey(newKey))
                focusedAreas.Add(newKey, null);
        }

        public ControlTemplate LassoTemplate {
            get { return GetValue(LassoTemplateProperty) as ControlTemplate; }
            set { SetValue(LassoTemplateProperty, value); }
        }
        /// <summary>
        /// Hands the new template straight to the adorner.
        /// </summary>
        static void OnLassoTemplateChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) {
            (target as SelectionArea).adorner.Refresh(e.NewValue as ControlTemplate);
        }

        public Geometry LassoGeometry {
            get { return GetValue(LassoGeometryProperty) as Geometry; }
            set { SetValue(LassoGeometryProperty, value); }
        }
        /// <summary>
        /// Only re-sizes the adorner in LassoBounds mode. In ClipBounds mode the adorner keeps the
        /// clip size set elsewhere, whatever the lasso shape becomes.
        /// </summary>
        static void OnLassoGeometryChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) {
            var area = target as SelectionArea;
            var geometry = e.NewValue as Geometry;
            if (area.LassoArrangeType == LassoArrangeType.LassoBounds && geometry != null) {
                area.adorner.Refresh(geometry.Bounds);
            }
        }

        public LassoArrangeType LassoArrangeType {
            get { return (LassoArrangeType)GetValue(LassoArrangeTypeProperty); }
            set { SetValue(LassoArrangeTypeProperty, value); }
        }
        /// <summary>
        /// Re-sizes the adorner for the newly chosen mode. LassoBounds uses the lasso's bounds with
        /// no transform. ClipBounds uses the clip bounds together with the inverse of the
        /// area-to-adorner-layer transform.
        /// </summary>
        static void OnLassoArrangeTypeChanged(DependencyObject target, DependencyPropertyChangedEventArgs e) {
            var area = target as SelectionArea;
            Geometry geometry = null;
            Transform transform = null;

            switch ((LassoArrangeType)e.NewValue) {
                case LassoArrangeType.LassoBounds:
                    geometry = area.LassoGeometry;
                    break;
                case LassoArrangeType.ClipBounds:
                    geometry = area.clipGeometry;
                    if (geometry != null) {
                        transform = (Transform)geometry.Transform.Inverse;
                    }
                    break;
            }
            // Nothing is refreshed while the chosen geometry is missing, for example ClipBounds
            // before the first layout; OnRenderSizeChanged refreshes it later.
            if (geometry != null) {
                area.adorner.Refresh(geometry.Bounds, transform);
            }
        }

        public Point StartPosition {
            get { return (Point)GetValue(StartPositionProperty); }
            private set { SetValue(StartPositionProperty, value); }
        }

        public Point CurrentPosition {
            get { return (Point)GetValue(CurrentPositionProperty); }
            private set { SetValue(CurrentPositionProperty, value); }
        }

        #endregion

        #region Internal protocols

        /// <summary>
        /// Entry point for a press on one of this area's items; behaviour depends on SelectionType,
        /// and only Extended and Lasso start a drag from here.
        /// </summary>
        internal void NotifyItemClicked(SelectionAreaItem item) {
            // The adorner layer is looked up again when OnInitialized found none. A click cannot
            // show the lasso without it.
            if (adornerLayer == null) adornerLayer = AdornerLayer.GetAdornerLayer(this);
            if (adornerLayer == null) {
                throw new NullReferenceException("Could not get an AdornerLayer object. Initialization cannot continue.");
            }

            // Cleared on every item press; only the Extended/Lasso branch below sets it again.
            clickedItem = null;

            switch (SelectionType) {
                case SelectionType.Single:
                    // Single: an unselected item replaces the whole selection. Ctrl on a selected
                    // item unselects it. A plain click on a selected item changes nothing.
                    if (!item.IsSelected) {
                        ClearTargetArea();
                        Select(item);
                    }
                    else if (IsControlKeyPressed) {
                        Unselect(item);
                    }
                    break;
                case SelectionType.Multiple:
                    // In a shared scope, the first click after another area held focus clears that
                    // other area's selection before toggling here.
                    if (UseScopedSelection && FocusedArea != this) {
                        ClearTargetArea();
                    }
                    ToggleSelect(item);
                    break;
                case SelectionType.Extended:
                case SelectionType.Lasso:
                    // Returns before focus and mouse capture change, so a rejected Ctrl+click
                    // leaves the other area's selection and focus untouched.
                    if (!CanPerformSelection) {
                        return;
                    }

                    if (IsControlKeyPressed) {
                        ToggleSelect(item);
                    }
                    else if (!item.IsSelected) {
                        ClearTargetArea();
                        Select(item);
                    }
                    else {
                        // A press on an already-selected item is remembered rather than acted on,
                        // so dragging from it keeps the group; a release without a lasso then
                        // narrows the selection to this item.
                        clickedItem = item;
                    }
                    StartPosition = Mouse.GetPosition(this);
                    CurrentPosition = StartPosition;
                    // The clip keeps the lasso visual inside this area's bounds, even though the
                    // adorner layer usually covers a larger region.
                    adornerLayer.Clip = clipGeometry;
                    adornerLayer.Remove(adorner);
                    adornerLayer.Add(adorner);
                    isMouseDown = true;
                    break;
            }

            // Recorded for every selection type, so a later Multiple click or scoped clear in
            // another area targets this one.
            FocusedArea = this;
            // Capturing routes MouseMove and MouseLeftButtonUp here even when the pointer leaves
            // the area, which the drag and release logic rely on.
            Mouse.Capture(this);
        }
        #endregion

        #region Overrides

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            adornerLayer = AdornerLayer.GetAdornerLayer(this);
        }

        /// <summary>
        /// Generated containers are SelectionAreaItem, and items that already are SelectionAreaItem
        /// are used as their own containers.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride() {
            return new SelectionAreaItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item) {
            return (item is SelectionAreaItem);
        }

        /// <summary>
        /// Starts a lasso from empty space, only for SelectionType.Lasso; Extended starts drags
        /// only from item presses. Without Ctrl the scope's current selection is cleared first, and
        /// with Ctrl the drag adds to it.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            base.OnMouseLeftButtonDown(e);
            
            if(SelectionType == SelectionType.Lasso) {
                if (!CanPerformSelection) { return; }

                if (!IsControlKeyPressed) {
                    ClearTargetArea();
                }

                StartPosition = Mouse.GetPosition(this);
                CurrentPosition = StartPosition;
                clickedItem = null;
                FocusedArea = this;
                if (adornerLayer == null) adornerLayer = AdornerLayer.GetAdornerLayer(this);
                adornerLayer.Clip = clipGeometry;
                adornerLayer.Remove(adorner);
                adornerLayer.Add(adorner);
                isMouseDown = true;
                // Marking the event handled stops the press from bubbling to enclosing elements,
                // including an outer SelectionArea.
                e.Handled = true;
                
                Mouse.Capture(this);
            }

            
        }

        /// <summary>
        /// While a drag is active, each move re-runs the hit test in preview mode, so the selection
        /// follows the lasso live.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);

            if (!isMouseDown) { return; }
            CurrentPosition = Mouse.GetPosition(this);
            DoSelection(true);
            e.Handled = true;
        }

        /// <summary>
        /// Releases capture for every selection type; the deferred clicked-item rule runs before
        /// the isMouseDown check, so it also applies when no drag is active.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
            base.OnMouseLeftButtonUp(e);
            Mouse.Capture(null);

            if (clickedItem != null) {
                // Example: three items are selected and the user presses and releases on one of
                // them without Ctrl or dragging; the other two are unselected here.
                UnselectAllExceptThisItem(clickedItem);//When a binding context changes, causing the datacontext of the selection area changes, the last clicked would usually lost its focus.
            }

            if (!isMouseDown) { return; }
            DoSelection(false);
            // Restores the "no drag" sentinel after the final selection has been computed, since
            // ordering in DoSelection reads the real positions.
            StartPosition = new Point(double.NegativeInfinity, double.NegativeInfinity);
            CurrentPosition = StartPosition;
            isMouseDown = false;
            adornerLayer.Remove(adorner);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Turns LassoGeometry into a selection by hit-testing this area's own items. With
        /// previewing false it also finalises the order and raises a selection event.
        /// </summary>
        private void DoSelection(bool previewing) {
            SelectionAreaItem item = null;

            if (LassoGeometry != null) {
                var capturedItems = new List<SelectionAreaItem>();
                HitTestParameters parameters;
                var rect = LassoGeometry as RectangleGeometry;
                // A rectangle under 5 by 5 on both sides counts as a click: only its top-left
                // point is tested. Example: a 3×2 drag from (40,60) tests the point (40,60) and
                // keeps clickedItem.
                if (rect != null && rect.Rect.Width < 5 && rect.Rect.Height < 5) {
                    parameters = new PointHitTestParameters(rect.Rect.Location);
                }
                else {
                    //reset the selected item
                    clickedItem = null;
                    parameters = new GeometryHitTestParameters(LassoGeometry);
                }
                VisualTreeHelper.HitTest(this,
                    //Filter:
                    d => {
                        // Own items are tested as whole units without looking inside them. Any
                        // other visual, including another area's items, is skipped while its
                        // children are still searched.
                        item = d as SelectionAreaItem;
                        if (item != null && item.ParentSelectionArea == this) {
                            return HitTestFilterBehavior.ContinueSkipChildren;
                        }
                        return HitTestFilterBehavior.ContinueSkipSelf;
                    },
                    //Result:
                    result => {
                        // Point tests add whatever item was hit; geometry tests add items fully
                        // inside, fully containing or merely overlapping the lasso, and drop only
                        // empty intersections.
                        if (result is PointHitTestResult) {
                            capturedItems.Add(result.VisualHit as SelectionAreaItem);
                        }
                        else {
                            var det = ((GeometryHitTestResult)result).IntersectionDetail;
                            switch (det) {
                                case IntersectionDetail.FullyContains:
                                case IntersectionDetail.FullyInside:
                                case IntersectionDetail.Intersects:
                                    capturedItems.Add(result.VisualHit as SelectionAreaItem);
                                    break;
                            }
                        }
                        return HitTestResultBehavior.Continue;
                    },
                    //Parameters:
                    parameters);

                // Keeps the pressed, already-selected item selected even when the small click
                // point misses it, and puts it first.
                if (clickedItem != null && !capturedItems.Contains(clickedItem)) {
                    capturedItems.Insert(0, clickedItem);
                }
                // Replaces the selection with exactly the captured items; an empty capture list
                // clears this area's selection.
                Select(capturedItems, true);
            }

            // With nothing selected, a container enclosing this area is looked up. If there is
            // one, the click is forwarded to the area that item reports as its parent, so a press
            // on an empty nested area selects the item that holds it.
            if (SelectedItems.Count == 0) { //0 means empty area was clicked
                item = ItemsControl.ContainerFromElement(null, this) as SelectionAreaItem;
                if(item != null) {
                    var area = item.ParentSelectionArea;
                    if (area != null) {
                        area.NotifyItemClicked(item);
                        return;
                    }
                }
            }

            else if (!previewing) {
                UpdateOrderedSelectedItems();
                // Raised after the ordered list is rebuilt, with empty added and removed lists, so
                // handlers must read SelectedItems or OrderedSelectedItems for the result.
                OnSelectionChanged(new SelectionChangedEventArgs(SelectionChangedEvent, new List<object>(), new List<object>()));
            }

        }

        /// <summary>
        /// Orders the selection as the lasso swept it: items are grouped into rows by their exact
        /// screen Y. The rows are sorted by Y in the vertical drag direction, and each row by X in
        /// the horizontal drag direction.
        /// </summary>
        private void UpdateOrderedSelectedItems() {
            if (!IsUpdatingSelectedItems) {
                OrderedSelectedItems.Clear();

                // With zero or one selected item there is nothing to order, so the else branch
                // copies SelectedItems as is.
                if (SelectedItems.Count > 1) {
                    var containers = from object o in SelectedItems
                                     select ItemContainerGenerator.ContainerFromItem(o) as SelectionAreaItem;
                    var ordered = new List<SelectionAreaItem>();

                    //This part orders the selection according to where the selection started.

                    var sx = StartPosition.X < CurrentPosition.X;
                    // Strict comparisons: a drag with no horizontal or vertical movement counts as
                    // leftward or upward. Example: dragging (10,10) to (200,150) with items at
                    // screen (50,100), (20,100) and (30,40) yields (30,40), (20,100), (50,100).
                    var sy = StartPosition.Y < CurrentPosition.Y;
                    // Each container's own top-left corner, converted to screen coordinates, is
                    // the point used for grouping and sorting.
                    var ori = new Point(0, 0);
                    if (sx && sy) { //Top-left to bottom-right
                        foreach (var group in (from item in containers
                                               group item by item.PointToScreen(ori).Y into g
                                               orderby g.Key
                                               select g)) {
                            ordered.AddRange(from item in @group
                                             orderby item.PointToScreen(ori).X
                                             select item);
                        }
                    }
                    else if (sx && !sy) { //Bottom-left to top-right
                        foreach (var group in (from item in containers
                                               group item by item.PointToScreen(ori).Y into g
                                               orderby g.Key descending
                                               select g)) {
                            ordered.AddRange(from item in @group
                                             orderby item.PointToScreen(ori).X
                                             select item);
                        }
                    }
                    else if (!sx && sy) { //Top-right to bottom-left
                        foreach (var group in (from item in containers
                                               group item by item.PointToScreen(ori).Y into g
                                               orderby g.Key
                                               select g)) {
                            ordered.AddRange(from item in @group
                                             orderby item.PointToScreen(ori).X descending
                                             select item);
                        }
                    }
                    else if (!sx && !sy) { //Bottom-right to top-left
                        foreach (var group in (from item in containers
                                               group item by item.PointToScreen(ori).Y into g
                                               orderby g.Key descending
                                               select g)) {
                            ordered.AddRange(from item in @group
                                             orderby item.PointToScreen(ori).X descending
                                             select item);
                        }
                    }

                    // Maps the ordered containers back to the data items stored in SelectedItems.
                    OrderedSelectedItems.AddRange(from i in ordered select ItemContainerGenerator.ItemFromContainer(i));
                }

                else {
                    OrderedSelectedItems.AddRange(from object o in SelectedItems select o);
                }
            }
        }

        #endregion

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo) {
            base.OnRenderSizeChanged(sizeInfo);

            if (adornerLayer == null) adornerLayer = AdornerLayer.GetAdornerLayer(this);
            // Bounds of everything rendered by the area, in its own coordinates; the transform
            // added next moves them into adorner-layer space for use as a clip.
            clipGeometry = new RectangleGeometry(VisualTreeHelper.GetDescendantBounds(this));
            clipGeometry.Transform = (Transform)TransformToVisual(adornerLayer);
            // Frozen because the geometry is only replaced, never edited, and it is handed to the
            // adorner layer as its Clip.
            clipGeometry.Freeze();

            // ClipBounds mode tracks the area's size, so the adorner is re-sized on every layout
            // change.
            if (LassoArrangeType == LassoArrangeType.ClipBounds) {
                adorner.Refresh(clipGeometry.Bounds, (Transform)clipGeometry.Transform.Inverse);
            }

        }

        #region Helper properties
        static bool IsControlKeyPressed { get { return (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control; } }
        /// <summary>
        /// Reads and writes this area's Scope slot in the static dictionary, so every area with the
        /// same Scope sees the same value.
        /// </summary>
        SelectionArea FocusedArea {
            get { return focusedAreas[Scope]; }
            set { focusedAreas[Scope] = value; }
        }
        /// <summary>
        /// Only blocks a scoped Ctrl+click or Ctrl+drag in this area while a different area in the
        /// scope holds focus and has a selection. Example: area A has two items selected and the
        /// user Ctrl+clicks in area B of the same scope, so this is false; a plain click is allowed
        /// and clears A.
        /// </summary>
        bool CanPerformSelection {
            get { return UseScopedSelection == false || !IsControlKeyPressed || FocusedArea == null || FocusedArea == this || FocusedArea.SelectedItems.Count == 0; }
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Adds the item's data object, not the container, to SelectedItems. This and the other
        /// helpers do nothing while a batch update is already open.
        /// </summary>
        void Select(SelectionAreaItem item) {
            if (!IsUpdatingSelectedItems) {
                BeginUpdateSelectedItems();
                SelectedItems.Add(ItemContainerGenerator.ItemFromContainer(item));
                EndUpdateSelectedItems();
            }
        }

        /// <summary>
        /// Adds every listed item and, when set is true, removes the previously selected items not
        /// in the list, so the result equals the list.
        /// </summary>
        void Select(List<SelectionAreaItem> items, bool set) {
            var containers = from i in items
                             select ItemContainerGenerator.ItemFromContainer(i);
            // Computed before the additions, from the selection as it stood on entry.
            var toRemove = SelectedItems.Cast<object>().Except(containers).ToList();

            if (!IsUpdatingSelectedItems) {
                BeginUpdateSelectedItems();
                foreach (var item in containers) {
                    SelectedItems.Add(item);
                }
                if (set) {
                    foreach (var item in toRemove) {
                        SelectedItems.Remove(item);
                    }
                }
                EndUpdateSelectedItems();
            }
        }

        void Unselect(SelectionAreaItem item) {
            if (!IsUpdatingSelectedItems) {
                BeginUpdateSelectedItems();
                SelectedItems.Remove(ItemContainerGenerator.ItemFromContainer(item));
                EndUpdateSelectedItems();
            }
        }

        /// <summary>
        /// Flips the item using its container's IsSelected state.
        /// </summary>
        void ToggleSelect(SelectionAreaItem item) {
            if (item.IsSelected) {
                Unselect(item);
            }
            else {
                Select(item);
            }
        }

        /// <summary>
        /// Removes each selected data item whose container is not the given one, leaving at most
        /// that item selected.
        /// </summary>
        void UnselectAllExceptThisItem(SelectionAreaItem item) {
            if (!IsUpdatingSelectedItems) {
                BeginUpdateSelectedItems();
                (from object a in SelectedItems
                 where item != ItemContainerGenerator.ContainerFromItem(a)
                 select a).ToList().ForEach(a => SelectedItems.Remove(a));
                EndUpdateSelectedItems();
            }
        }

        /// <summary>
        /// In scoped mode this clears the scope's focused area, which may be another area, and does
        /// nothing when the scope has no focused area yet; otherwise it clears this area.
        /// </summary>
        void ClearTargetArea() {
            (UseScopedSelection ? FocusedArea : this)?.UnselectAll();
        }

        #endregion
    }
}
