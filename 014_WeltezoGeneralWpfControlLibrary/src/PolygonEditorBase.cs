/*
 * An abstract WPF control that draws a quad-shaped editor from parts keyed by `ElementsT` and lets
 * the user drag its handles to reshape it. Each part goes through `UpdateComponent` into
 * `elements`, which doubles as the visual-child list, and the subclass maps child indexes back to
 * keys. Handles can be dragged two ways. A `Thumb` raises `DragDelta`, which `trHandle_DragDelta`
 * turns into a `DeformQuad` call. A left press on the editor itself grabs the nearest enabled
 * entry in `handleLocations`, and later mouse moves feed offsets to `DeformQuad` until any button
 * is released. Both paths also set `SelectedHandle`.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Linq;
using System;

namespace Weltezo.General.WpfControlLibrary
{

    public abstract class PolygonEditorBase<ElementsT> : Control where ElementsT : struct
    {
        /// <summary>
        /// Attached key that tags a thumb with the handle it represents; `trHandle_DragDelta` and
        /// `OnPreviewMouseDown` read it back to know which handle moved.
        /// </summary>
        public static readonly DependencyProperty QuadLocationProperty = DependencyProperty.RegisterAttached("QuadLocation", typeof(ElementsT), typeof(PolygonEditorBase<ElementsT>), new UIPropertyMetadata());
        public static readonly DependencyProperty ThumbSizeProperty = DependencyProperty.Register("ThumbSize", typeof(double), typeof(PolygonEditorBase<ElementsT>), new UIPropertyMetadata(30.0));
        public static readonly DependencyProperty SelectedHandleProperty = DependencyProperty.Register("SelectedHandle", typeof(ElementsT), typeof(PolygonEditorBase<ElementsT>));
        /// <summary>
        /// Kept in a field so `ClearThumb` can unsubscribe the same delegate instance that
        /// `SetThumb` subscribed.
        /// </summary>
        protected DragDeltaEventHandler thumbDragHandler;

        protected PolygonEditorBase()
        {
            thumbDragHandler = new DragDeltaEventHandler(trHandle_DragDelta);
        }

        protected Polygon NewDefaultPolygon()
        {
            return NewDefaultPolygon("Left");
        }

        /// <summary>
        /// `borderThicknessPath` picks one side of `BorderThickness` as the stroke width, e.g.
        /// "Left" binds to `BorderThickness.Left`; fill follows `Foreground` and stroke follows
        /// `BorderBrush`.
        /// </summary>
        protected Polygon NewDefaultPolygon(string borderThicknessPath)
        {
            Polygon r = new Polygon();
            r.SetBinding(Polygon.FillProperty, new Binding("Foreground") { Source = this });
            r.SetBinding(Polygon.StrokeThicknessProperty, new Binding("BorderThickness." + borderThicknessPath) { Source = this });
            r.SetBinding(Polygon.StrokeProperty, new Binding("BorderBrush") { Source = this });
            return r;
        }

        /// <summary>
        /// One element per key; its count is the visual-child count, so every key here is a
        /// rendered child.
        /// </summary>
        protected Dictionary<ElementsT, UIElement> elements = new Dictionary<ElementsT, UIElement>();
        /// <summary>
        /// Handle rectangles used only by `OnMouseLeftButtonDown` to pick the handle nearest the
        /// press; a key here without an entry in `elements` makes that lookup throw.
        /// </summary>
        protected Dictionary<ElementsT, Rect> handleLocations = new Dictionary<ElementsT, Rect>();

        /// <summary>
        /// Removes any element already stored under the key from the visual children before
        /// replacing it, so a key never owns two children; the old element's drag subscription is
        /// left as it was.
        /// </summary>
        protected virtual void UpdateComponent(ElementsT location, UIElement newControl)
        {
            UIElement element;
            if (elements.TryGetValue(location, out element))
            {
                RemoveVisualChild(element);
            }
            elements[location] = newControl;
            AddVisualChild(newControl);
            InvalidateMeasure();
            InvalidateArrange();
        }

        protected override int VisualChildrenCount
        {
            get { return elements.Count; }
        }

        /// <summary>
        /// The index is turned into a key by the subclass, which must return a key present in
        /// `elements` for each index from 0 to `Count - 1`, or the dictionary indexer throws.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return elements[GetVisualChildFromIndex(index)];
        }

        protected abstract ElementsT GetVisualChildFromIndex(int index);

        /// <summary>The parts take the room the editor is given; with no bound it asks for none.</summary>
        protected override Size MeasureOverride(Size constraint)
        {
            foreach (var element in elements.Values)
            {
                element.Measure(constraint);
            }
            // With constraint (Infinity, 200) the editor reports (0, 200), whatever the children
            // measured.
            return new Size(double.IsInfinity(constraint.Width) ? 0 : constraint.Width, double.IsInfinity(constraint.Height) ? 0 : constraint.Height);
        }

        public static ElementsT GetQuadLocation(DependencyObject obj)
        {
            return (ElementsT)obj.GetValue(QuadLocationProperty);
        }

        public static void SetQuadLocation(DependencyObject obj, ElementsT value)
        {
            obj.SetValue(QuadLocationProperty, value);
        }

        public double ThumbSize
        {
            get { return (double)GetValue(ThumbSizeProperty); }
            set { SetValue(ThumbSizeProperty, value); }
        }

        public ElementsT SelectedHandle
        {
            get { return (ElementsT)GetValue(SelectedHandleProperty); }
            set { SetValue(SelectedHandleProperty, value); }
        }

        /// <summary>
        /// A null thumb is ignored; otherwise it is tagged with its key, hooked to the drag
        /// handler, and made the child for that key.
        /// </summary>
        protected virtual void SetThumb(Thumb value, ElementsT location)
        {
            if (value != null)
            {
                SetQuadLocation(value, location);
                value.DragDelta += thumbDragHandler;
                UpdateComponent(location, value);
            }
        }

        /// <summary>
        /// Only detaches the drag handler; the thumb stays in `elements` until `UpdateComponent`
        /// replaces it.
        /// </summary>
        protected virtual void ClearThumb(Thumb value)
        {
            if (value != null)
            {
                value.DragDelta -= thumbDragHandler;
            }
        }

        /// <summary>
        /// Forces exactly four points before storing the polygon: six points drop the last two, two
        /// points gain two `(0,0)` points.
        /// </summary>
        protected virtual void SetPolygon(Polygon value, ElementsT element)
        {
            while (value.Points.Count > 4)
            {
                value.Points.RemoveAt(value.Points.Count - 1);
            }
            while (value.Points.Count < 4)
            {
                value.Points.Add(default(Point));
            }

            UpdateComponent(element, value);
        }

        /// <summary>
        /// Usable as a property-changed callback; `d` must be a
        /// `PolygonEditorBase&lt;ElementsT&gt;` or the cast throws.
        /// </summary>
        public static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PolygonEditorBase<ElementsT>) d).InvalidateArrange();
        }

        /// <summary>
        /// Clamps to the unit range, e.g. 1.3 gives 1 and -0.2 gives 0.
        /// </summary>
        protected double Limit(double value)
        {
            return Limit(value, 0, 1);
        }

        protected double Limit(double value, double min, double max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        /// <summary>
        /// Both drag paths pass pixel offsets: thumb drag deltas, or mouse position minus press
        /// point in the grabbed element's coordinates.
        /// </summary>
        protected abstract void DeformQuad(ElementsT location, double HorizontalChange, double VerticalChange);

        /// <summary>
        /// Drags from disabled sources are ignored; the handle is marked selected before the quad
        /// is deformed.
        /// </summary>
        protected virtual void trHandle_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (e.Source is UIElement && ((UIElement)e.Source).IsEnabled)
            {
                var changedTab = GetQuadLocation(e.Source as DependencyObject);
                SelectedHandle = changedTab;
                DeformQuad(changedTab, e.HorizontalChange, e.VerticalChange);
            }
        }

        /// <summary>
        /// Walks up from the element actually hit to its enclosing `Thumb`, so a press on a thumb
        /// selects it even if no drag follows; base handling always runs.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            var thumb = VisualTreeHelperExtended.FindVisualParent<Thumb>(e.OriginalSource as DependencyObject);

            if (thumb != null)
            {
                var quadLocation = GetQuadLocation(thumb);
                SelectedHandle = quadLocation;
            }
            base.OnPreviewMouseDown(e);
        }

        protected Point MouseDownPoint;
        protected bool dragActive = false;
        protected ElementsT grabbedHandle;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            var grabPoint = e.GetPosition(this);
            // Only handles whose element is enabled compete, ordered by distance from the
            // rectangle's midpoint to the press; with none left `FirstOrDefault` yields null and
            // no drag starts.
            var closestHandle = handleLocations
                .Where(pair => elements[pair.Key].IsEnabled)
                .OrderBy(pair => pair.Value.Midpoint().Distance(grabPoint))
                .Select(p => new { Location = p.Key, Rect = p.Value })
                .FirstOrDefault();
            if (closestHandle != null)
            {
                // Capturing keeps move and up events coming to the editor while the pointer is
                // outside it.
                Mouse.Capture(this);
                grabbedHandle = closestHandle.Location;
                SelectedHandle = closestHandle.Location;
                // Press point is stored relative to the grabbed element, so later offsets are
                // measured in that element's space.
                MouseDownPoint = e.GetPosition(elements[grabbedHandle]);
                dragActive = true;
            }
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragActive)
            {
                // E.g. pressed at (5,5) and now at (12,5) in the handle's coordinates gives
                // `DeformQuad(handle, 7, 0)`.
                var mousePos = e.GetPosition(elements[grabbedHandle]);
                DeformQuad(grabbedHandle, mousePos.X - MouseDownPoint.X, mousePos.Y - MouseDownPoint.Y);
            }
        }

        /// <summary>
        /// Any button release ends the drag and releases capture, not only the left button.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            Mouse.Capture(null);
            dragActive = false;
            base.OnMouseUp(e);
        }

        /// <summary>
        /// The border's background follows the named property of this editor.
        /// </summary>
        protected virtual Border NewDefaultBackground(string propertyBinding)
        {
            var background = new Border();
            background.SetBinding(Border.BackgroundProperty, new Binding(propertyBinding) { Source = this });
            return background;
        }

        /// <summary>
        /// One binding object feeds both width and height, so default thumbs are square at
        /// `ThumbSize`.
        /// </summary>
        protected virtual Thumb NewDefaultThumb()
        {
            var thumb = new Thumb();
            var sizeBinding = new Binding("ThumbSize") {Source = this};
            thumb.SetBinding(Thumb.WidthProperty, sizeBinding);
            thumb.SetBinding(Thumb.HeightProperty, sizeBinding);
            return thumb;
        }

        public abstract void Flatten(ElementsT handle);
    }
}
