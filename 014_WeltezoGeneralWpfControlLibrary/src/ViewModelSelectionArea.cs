/*
 * A Decorator that lets the user drag out a selection lasso with the left mouse button and reports
 * which data items it covers. A press captures the mouse, records StartPosition and
 * CurrentPosition relative to this element, and shows a TemplatedAdorner. Each move updates
 * CurrentPosition and hit-tests the child visuals against LassoGeometry, raising a bubbling
 * SelectionChanged with Preview true. Release raises it with Preview false, resets the positions
 * and removes the adorner. LassoGeometry is read here, never computed from the positions, and
 * LassoArrangeType decides how its bounds place the adorner.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Weltezo.General.WpfControlLibrary
{
	public class ViewModelSelectionArea
      : Decorator
   {
      #region Public Properties - Dependency Properties.

      /// <summary>
      /// Identifies the <see cref="LassoTemplate"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty LassoTemplateProperty = DependencyProperty.Register(
         "LassoTemplate", typeof(ControlTemplate), typeof(ViewModelSelectionArea),
         new PropertyMetadata(OnLassoTemplateChanged));
      /// <summary>
      /// Identifies the <see cref="LassoGeometry"/> dependency property.
      /// </summary>
      public static DependencyProperty LassoGeometryProperty = DependencyProperty.Register(
         "LassoGeometry", typeof(Geometry), typeof(ViewModelSelectionArea),
         new PropertyMetadata(OnLassoGeometryChanged));
      /// <summary>
      /// Identifies the <see cref="LassoArrangeType"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty LassoArrangeTypeProperty = DependencyProperty.Register(
         "LassoArrangeType", typeof(LassoArrangeType), typeof(ViewModelSelectionArea),
         new PropertyMetadata(OnLassoArrangeTypeChanged));
      /// <summary>
      /// Identifies the <see cref="StartPosition"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty StartPositionProperty = DependencyProperty.Register(
         "StartPosition", typeof(Point), typeof(ViewModelSelectionArea));
      /// <summary>
      /// Identifies the <see cref="CurrentPosition"/> dependency property.
      /// </summary>
      public static readonly DependencyProperty CurrentPositionProperty = DependencyProperty.Register(
         "CurrentPosition", typeof(Point), typeof(ViewModelSelectionArea));

      /// <summary>
      /// Gets or sets the template for the area select rectangle.
      /// </summary>
      public ControlTemplate LassoTemplate
      {
         get
         {
            return this.GetValue(LassoTemplateProperty) as ControlTemplate;
         }
         set
         {
            this.SetValue(LassoTemplateProperty, value);
         }
      }
      /// <summary>
      /// Gets or sets the geometry for the area select rectangle.
      /// </summary>
      public Geometry LassoGeometry
      {
         get
         {
            return this.GetValue(LassoGeometryProperty) as Geometry;
         }
         set
         {
            this.SetValue(LassoGeometryProperty, value);
         }
      }
      /// <summary>
      /// Gets or sets the rectangle bounds for the area select rectangle.
      /// </summary>
      public LassoArrangeType LassoArrangeType
      {
         get
         {
            return (LassoArrangeType)this.GetValue(LassoArrangeTypeProperty);
         }
         set
         {
            this.SetValue(LassoArrangeTypeProperty, value);
         }
      }
      /// <summary>
      /// Gets/Internalizes the relative start mouse position for rectangle placement.
      /// </summary>
      public Point StartPosition
      {
         get
         {
            return (Point)this.GetValue(StartPositionProperty);
         }
         private set
         {
            this.SetValue(StartPositionProperty, value);
         }
      }
      /// <summary>
      /// Gets/Internalizes the relative current mouse position for rectangle placement.
      /// </summary>
      public Point CurrentPosition
      {
         get
         {
            return (Point)this.GetValue(CurrentPositionProperty);
         }
         private set
         {
            this.SetValue(CurrentPositionProperty, value);
         }
      }

      /// <summary>
      /// Notifies a new selection being done immediately.
      /// </summary>
      internal void NotifyItemClicked(SelectionAreaItem item)
      {
         // adornerLayer is looked up on initialization, on resize and on a direct press; this
         // method throws if none of those lookups found one.
         if (this.adornerLayer == null) {
            throw new NullReferenceException("Could not get an AdornerLayer object. Initialization cannot continue.");
         }
         clickedItem = null;
         // Starts a drag from the current mouse position just as a press on the area does, but
         // without retrying the adorner layer lookup.
         this.StartPosition = Mouse.GetPosition(this);
         this.CurrentPosition = this.StartPosition;
         // Removing before adding keeps the adorner from sitting in the layer twice.
         this.adornerLayer.Remove(this.adorner);
         this.adornerLayer.Add(this.adorner);
         isMouseDown = true;
         Mouse.Capture(this);
      }

      #endregion
      #region Public Properties - Dependency Property Change Handlers.

      /// <summary>
      /// Pushes the new template into the adorner's control; the adorner exists from construction,
      /// so this works before the area is ever shown.
      /// </summary>
      private static void OnLassoTemplateChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
      {
         (target as ViewModelSelectionArea).adorner.Refresh(e.NewValue as ControlTemplate);
      }
      private static void OnLassoGeometryChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
      {
         Geometry newGeometry;

         ViewModelSelectionArea rect = target as ViewModelSelectionArea;
         newGeometry = e.NewValue as Geometry;
         // Only in LassoBounds mode does a new geometry move the adorner; in ClipBounds mode the
         // adorner moves only when LassoArrangeType itself changes.
         if (rect.LassoArrangeType == LassoArrangeType.LassoBounds && newGeometry != null) {
            rect.adorner.Refresh(newGeometry.Bounds, null);
         }
      }
      private static void OnLassoArrangeTypeChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
      {
         ViewModelSelectionArea rect;
         Transform transform;
         Geometry lassoGeometry;

         rect = target as ViewModelSelectionArea;
         lassoGeometry = null;
         transform = null;
         switch ((LassoArrangeType)e.NewValue) {
         case LassoArrangeType.LassoBounds:
            lassoGeometry = rect.LassoGeometry;
            break;
         case LassoArrangeType.ClipBounds:
            lassoGeometry = rect.LassoGeometry;
            if (lassoGeometry != null) {
               // Geometry.Transform defaults to Identity, whose inverse is Identity; a
               // non-invertible transform has a null Inverse, which leaves transform null.
               transform = lassoGeometry.Transform.Inverse as Transform;
            }
            break;
         }
         // Any other arrange type, or a null geometry, leaves the adorner as it was; an empty
         // geometry has Rect.Empty bounds, which Refresh ignores.
         if (lassoGeometry != null) {
            rect.adorner.Refresh(lassoGeometry.Bounds, transform);
         }
      }

      #endregion
      #region Constructor.

      /// <summary>
      /// Creates a new instance.
      /// </summary>
      public ViewModelSelectionArea()
      {
         // Clips the child content to this element's bounds.
         this.ClipToBounds = true;
         // Negative infinity in both coordinates marks that no drag is in progress; mouse-up
         // restores this value.
         this.StartPosition =
         this.CurrentPosition = new Point(Double.NegativeInfinity, Double.NegativeInfinity);
         // The adorner is created here but enters the adorner layer only on a press.
         this.adorner = new TemplatedAdorner(this);
      }

      #endregion
      #region Private Methods.

      protected override void OnInitialized(EventArgs e)
      {
         base.OnInitialized(e);
         // GetAdornerLayer returns null when no AdornerLayer exists above this element yet, so the
         // lookup is retried later.
         this.adornerLayer = AdornerLayer.GetAdornerLayer(this);
      }
      protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
      {
         Boolean control;

         base.OnMouseLeftButtonDown(e);

         control = ViewModelSelectionArea.IsControlKeyPressed;
         // Positions are taken relative to this element, the same space that the hit test in
         // DoSelection uses.
         this.StartPosition = Mouse.GetPosition(this);
         this.CurrentPosition = this.StartPosition;
         clickedItem = null;
         if (this.adornerLayer == null) {
            this.adornerLayer = AdornerLayer.GetAdornerLayer(this);
         }
         this.adornerLayer.Remove(this.adorner);
         this.adornerLayer.Add(this.adorner);
         isMouseDown = true;
         // Marking the press handled and capturing the mouse keeps later moves and the release
         // routed here, even when the pointer leaves the area.
         e.Handled = true;
         Mouse.Capture(this);
      }
      protected override void OnMouseMove(MouseEventArgs e)
      {
         base.OnMouseMove(e);

         // Moves without a preceding press here or a NotifyItemClicked call are passed over.
         if (this.isMouseDown == false) {
            return;
         }
         // CurrentPosition is updated before DoSelection reads LassoGeometry.
         this.CurrentPosition = Mouse.GetPosition(this);
         this.DoSelection(true);
         e.Handled = true;
      }
      protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
      {
         base.OnMouseLeftButtonUp(e);
         // Capture is released first, even when no drag is in progress.
         Mouse.Capture(null);

         if (clickedItem != null) {
            this.OnSelectionChanged(false, Enumerable.Repeat(clickedItem, 1));
         }
         if (this.isMouseDown == false) {
            return;
         }
         // The final pass raises SelectionChanged with Preview false before the positions reset
         // and the adorner leaves the layer.
         this.DoSelection(false);
         this.StartPosition =
         this.CurrentPosition = new Point(Double.NegativeInfinity, Double.NegativeInfinity);
         this.isMouseDown = false;
         this.adornerLayer.Remove(this.adorner);
      }

      private void DoSelection(Boolean previewing)
      {
         DependencyObject item;

         // Without a geometry, no hit test runs and no event is raised.
         if (this.LassoGeometry == null) {
            return;
         }

         // A HashSet collapses several visuals that share one DataContext, such as an item's child
         // elements inheriting it, into a single entry.
         var capturedItems = new HashSet<Object>();
         HitTestParameters parameters;
         RectangleGeometry rectGeom = this.LassoGeometry as RectangleGeometry;
         // A rectangle under 5 in both width and height counts as a click: a 2 by 3 rect at
         // (10,10) is tested as the point (10,10), while a 4 by 40 rect still uses the geometry.
         if (rectGeom != null && rectGeom.Rect.Width < 5 && rectGeom.Rect.Height < 5)
         {
            parameters = new PointHitTestParameters(rectGeom.Rect.Location);
         }
         else
         {
            clickedItem = null;
            parameters = new GeometryHitTestParameters(this.LassoGeometry);
         }
         // The hit test walks this element's visual subtree, and the filter continues into every
         // visual.
         VisualTreeHelper.HitTest(
            this,
            filter => {
               item = filter as SelectionAreaItem;
               return HitTestFilterBehavior.Continue;
            },
            result => {
               PointHitTestResult pointResult;
               GeometryHitTestResult geomResult;
               IntersectionDetail intersectionDetail;
               FrameworkElement feContained;

               pointResult = result as PointHitTestResult;
               // Only FrameworkElements with a non-null DataContext contribute; other hits are
               // skipped.
               if (pointResult != null) {
                  feContained = pointResult.VisualHit as FrameworkElement;
                  if (feContained != null && feContained.DataContext != null) {
                     capturedItems.Add(feContained.DataContext);
                  }
               }
               else {
                  geomResult = result as GeometryHitTestResult;
                  intersectionDetail = geomResult.IntersectionDetail;
                  // Every overlap except Empty counts, so a partly covered item is selected just
                  // like a fully enclosed one.
                  switch (intersectionDetail) {
                  case IntersectionDetail.FullyContains:
                  case IntersectionDetail.Intersects:
                  case IntersectionDetail.FullyInside:
                     feContained = result.VisualHit as FrameworkElement;
                     if (feContained != null && feContained.DataContext != null) {
                        capturedItems.Add(feContained.DataContext);
                     }
                     break;
                  }
               }
               return HitTestResultBehavior.Continue;
            },
            parameters);
            if(clickedItem != null) {
               capturedItems.Add(clickedItem);
            }
            // OnSelectionChanged drops this call when nothing has changed since the last event.
            this.OnSelectionChanged(previewing, capturedItems);
      }

      protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
      {
         base.OnRenderSizeChanged(sizeInfo);
         // Retries the lookup that may have failed in OnInitialized.
         if (this.adornerLayer == null) {
            this.adornerLayer = AdornerLayer.GetAdornerLayer(this);
         }
      }
      private static Boolean IsControlKeyPressed
      {
         get
         {
            // Masking with Control ignores other modifiers held at the same time, so Ctrl+Shift
            // still counts.
            return (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
         }
      }

      /// <summary>
      /// The single lasso adorner, reused for every drag.
      /// </summary>
      private TemplatedAdorner adorner;
      private AdornerLayer adornerLayer;

      #endregion

      #region Instance Methods.

      /// <summary>
      /// True from a press or a NotifyItemClicked call until the release finishes the drag.
      /// </summary>
      private Boolean isMouseDown;
      private static SelectionAreaItem clickedItem = null;


      #endregion

      #region SelectionChanged routed event.

      /// <summary>
      /// Identifies the <see cref="SelectionChanged"/> attached event.
      /// </summary>
      public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
         "SelectionChanged", RoutingStrategy.Bubble, typeof(ViewModelSelectionChangedEventHandler), typeof(ViewModelSelectionArea));
      /// <summary>
      /// Raised when the selection changes.
      /// </summary>
      public event ViewModelSelectionChangedEventHandler SelectionChanged
      {
         add
         {
            // Handlers go through the routed event system, so a handler added here also receives
            // SelectionChanged raised by nested areas and bubbling up.
            this.AddHandler(SelectionChangedEvent, value);
         }
         remove
         {
            this.RemoveHandler(SelectionChangedEvent, value);
         }
      }

      /// <summary>
      /// Raises the <see cref="SelectionChanged"/> event when the selection differs from the last one raised.
      /// </summary>
      /// <param name="preview">Whether the selection is only a potential one.</param>
      /// <param name="selection">The selected items.</param>
      protected virtual void OnSelectionChanged(Boolean preview, IEnumerable<Object> selection)
      {
         // An event is raised only when none came before, the Preview flag differs, or the items
         // differ in content or order; two moves over the same items raise one preview, yet the
         // release still raises because Preview turns false.
         if (this.lastChange == null || this.lastChange.Preview != preview || this.lastChange.Selection.SequenceEqual(selection) == false) {
            // The stored arguments keep the same enumerable that handlers receive, and later calls
            // compare against it.
            this.lastChange = new ViewModelSelectionEventArgs {
               Preview = preview,
               Selection = selection,
               RoutedEvent = ViewModelSelectionArea.SelectionChangedEvent,
               Source = this
            };
            this.RaiseEvent(this.lastChange);
         }
      }

      /// <summary>
      /// The last raised arguments, kept per instance for the comparison above.
      /// </summary>
      private ViewModelSelectionEventArgs lastChange;
      #endregion
   }
}
