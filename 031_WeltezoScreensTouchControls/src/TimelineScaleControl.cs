/*
 * Draws a horizontal time ruler and places marker visuals along it, and lets the user drag markers
 * whose Position is two-way bound. Offset, ViewportWidth and the attached Position share one unit:
 * dividing by Scale gives minutes, and multiplying by RenderSize.Width / ViewportWidth gives
 * pixels. Changing Scale or ViewportWidth runs UpdateIntervals, which picks the tick, big-tick and
 * label spacing that OnRender then draws with. Visuals added to Children are mirrored into the
 * visual tree, and every render or Position change re-places the ContainerVisuals among them. The
 * three preview mouse handlers share the drag fields to turn pointer motion into Position updates.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Weltezo.General.Utilities;

namespace Weltezo.Screens.Touch.Controls
{
    /// <summary>
    /// Visuals written as XAML content land in Children, and the CollectionChanged handler copies
    /// them into the visual tree.
    /// </summary>
    [ContentProperty("Children")]
    public class TimelineScaleControl : Control
    {
        /// <summary>
        /// This collection is created with the control as its parent, so visuals added here report
        /// this control as Parent, which OnPositionChanged depends on to find its owner.
        /// </summary>
        private readonly VisualCollection internalVisuals;
        /// <summary>
        /// Each row holds {tick, big tick, label} spacing, from fine to coarse; SetIntervals picks
        /// a row and turns its numbers into seconds or minutes.
        /// </summary>
        private readonly int[,] intervals = new int[,]
        {
            { 1, 5, 10 },
            { 2, 10, 20 },
            { 5, 10, 30 },
            { 10, 30, 60 },
            { 30, 60, 120 },
            { 60, 120, 300 },
        };
        /// <summary>
        /// Row count of the table (six), used to map the fraction passed to SetIntervals onto a row
        /// index.
        /// </summary>
        private readonly int intervalCount;

        public TimelineScaleControl()
        {
            this.internalVisuals = new VisualCollection(this);
            // Every add, remove or reset on Children is mirrored into internalVisuals through this
            // handler.
            this.children.CollectionChanged += this.Children_CollectionChanged;
            this.intervalCount = this.intervals.GetLength(0);
        }

        /// <summary>
        /// Left edge of the visible range in Position units; OnRender draws Offset / Scale as the
        /// start time in minutes.
        /// </summary>
        public double Offset
        {
            get { return (double)this.GetValue(OffsetProperty); }
            set { this.SetValue(OffsetProperty, value); }
        }

        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register("Offset", typeof(double), typeof(TimelineScaleControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Width of the visible range in Position units; ViewportWidth / Scale is the visible
        /// length in minutes.
        /// </summary>
        public double ViewportWidth
        {
            get { return (double)this.GetValue(ViewportWidthProperty); }
            set { this.SetValue(ViewportWidthProperty, value); }
        }

        public static readonly DependencyProperty ViewportWidthProperty = DependencyProperty.Register("ViewportWidth", typeof(double), typeof(TimelineScaleControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnViewportWidthPropertyChanged));

        private static void OnViewportWidthPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((TimelineScaleControl)sender).UpdateIntervals();
        }

        /// <summary>
        /// Position units per minute; zero or negative makes OnRender draw only the background and
        /// makes UpdateIntervals fall back to hour spacing.
        /// </summary>
        public double Scale
        {
            get { return (double)this.GetValue(ScaleProperty); }
            set { this.SetValue(ScaleProperty, value); }
        }

        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(TimelineScaleControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, OnScalePropertyChanged));

        private static void OnScalePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((TimelineScaleControl)sender).UpdateIntervals();
        }

        /// <summary>
        /// Pen width of the baseline, which is also raised this far above the bottom edge; these
        /// three thickness properties are registered without AffectsRender, so a change shows at
        /// the next render caused by something else.
        /// </summary>
        public double ScaleThickness
        {
            get { return (double)this.GetValue(ScaleThicknessProperty); }
            set { this.SetValue(ScaleThicknessProperty, value); }
        }

        public static readonly DependencyProperty ScaleThicknessProperty = DependencyProperty.Register("ScaleThickness", typeof(double), typeof(TimelineScaleControl), new PropertyMetadata(0.0));

        public double TickThickness
        {
            get { return (double)this.GetValue(TickThicknessProperty); }
            set { this.SetValue(TickThicknessProperty, value); }
        }

        public static readonly DependencyProperty TickThicknessProperty = DependencyProperty.Register("TickThickness", typeof(double), typeof(TimelineScaleControl), new PropertyMetadata(0.0));

        public double BigTickThickness
        {
            get { return (double)this.GetValue(BigTickThicknessProperty); }
            set { this.SetValue(BigTickThicknessProperty, value); }
        }

        public static readonly DependencyProperty BigTickThicknessProperty = DependencyProperty.Register("BigTickThickness", typeof(double), typeof(TimelineScaleControl), new PropertyMetadata(0.0));

        private ObservableCollection<Visual> children = new ObservableCollection<Visual>();

        public ObservableCollection<Visual> Children
        {
            get { return this.children; }
            set { this.children = value; }
        }

        private void Children_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset supplies no OldItems, so the whole mirror is cleared here instead.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.internalVisuals.Clear();
            }

            // A Replace supplies both lists, so removing the old items and then adding the new
            // ones covers it.
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    this.internalVisuals.Remove((Visual)item);
                }
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    this.internalVisuals.Add((Visual)item);
                }
            }
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return this.internalVisuals.Count;
            }
        }

        protected override Visual GetVisualChild(Int32 index)
        {
            return this.internalVisuals[index];
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            return arrangeBounds;
        }

        /// <summary>
        /// The control asks for no space and takes whatever the parent arranges, since
        /// ArrangeOverride returns arrangeBounds unchanged.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            return new Size();
        }

        /// <summary>
        /// The cast selects the static attached-property accessor; the stored value is then
        /// converted to pixels from the left edge.
        /// </summary>
        public double GetPosition(ContainerVisual visual)
        {
            var propertyValue = GetPosition((DependencyObject)visual);
            return this.PositionPropertyToRenderPosition(propertyValue);
        }

        public void SetPosition(ContainerVisual visual, double position)
        {
            SetPosition((DependencyObject)visual, this.RenderPositionToPositionProperty(position));
        }

        private double PositionPropertyToRenderPosition(double propertyValue)
        {
            // Example: Offset 100, ViewportWidth 400, width 800 px; Position 150 maps to (150 -
            // 100) * 2 = 100 px, and the inverse below maps 100 px back to 100 + 100 * 400 / 800 =
            // 150.
            return (propertyValue - this.Offset) * (this.RenderSize.Width / this.ViewportWidth);
        }

        private double RenderPositionToPositionProperty(double renderPosition)
        {
            return this.Offset + (renderPosition * this.ViewportWidth / this.RenderSize.Width);
        }

        public static double GetPosition(DependencyObject obj)
        {
            return (double)(obj.GetValue(PositionProperty));
        }

        public static void SetPosition(DependencyObject obj, double value)
        {
            obj.SetValue(PositionProperty, value);
        }

        /// <summary>
        /// Attached to marker visuals and also to the control itself for the click-to-move case; a
        /// change re-places the visual.
        /// </summary>
        public static readonly DependencyProperty PositionProperty = DependencyProperty.RegisterAttached("Position", typeof(double), typeof(TimelineScaleControl), new PropertyMetadata(0.0, OnPositionChanged));

        private static void OnPositionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // Only a ContainerVisual hosted directly by this control is moved; any other object
            // just stores the value.
            if (sender is ContainerVisual)
            {
                var owner = ((ContainerVisual)sender).Parent as TimelineScaleControl;
                if (owner != null)
                {
                    owner.UpdatePosition((ContainerVisual)sender);
                }
            }
        }

        private void UpdatePosition(ContainerVisual visual)
        {
            var visualBounds = visual.ContentBounds;
            // Subtracting half the content width plus its left edge centres the content on the
            // position's pixel.
            var x = this.GetPosition(visual) - (visualBounds.Width / 2 + visualBounds.Left + 1);
            var y = this.RenderSize.Height - visualBounds.Height + visualBounds.Top + 2;
            visual.Offset = new Vector(x, y);
            // The clip starts at (-x, -y) in the visual's own coordinates, so it matches the
            // control's rectangle and cuts markers at the control's edges.
            visual.Clip = new RectangleGeometry(new Rect(-x, -y, this.RenderSize.Width, this.RenderSize.Height));
        }

        private void UpdatePositions()
        {
            // Visuals in Children that aren't ContainerVisuals are left where they are.
            foreach (var visual in this.Children.OfType<ContainerVisual>())
            {
                this.UpdatePosition(visual);
            }
        }

        public static object GetSelectCommandParameter(DependencyObject obj)
        {
            return (obj.GetValue(SelectCommandParameterProperty));
        }

        public static void SetSelectCommandParameter(DependencyObject obj, object value)
        {
            obj.SetValue(SelectCommandParameterProperty, value);
        }

        /// <summary>
        /// Value passed to SelectCommand when a press starts a drag on the object carrying it.
        /// </summary>
        public static readonly DependencyProperty SelectCommandParameterProperty = DependencyProperty.RegisterAttached("SelectCommandParameter", typeof(object), typeof(TimelineScaleControl), new PropertyMetadata(null));

        public ICommand SelectCommand
        {
            get { return (ICommand)this.GetValue(SelectCommandProperty); }
            set { this.SetValue(SelectCommandProperty, value); }
        }

        public static readonly DependencyProperty SelectCommandProperty = DependencyProperty.Register("SelectCommand", typeof(ICommand), typeof(TimelineScaleControl), new PropertyMetadata(null));

        protected void ExecuteSelectCommand(object commandParameter)
        {
            // A RoutedCommand needs a target, so this control is used as the target; CanExecute
            // isn't consulted, and a null command does nothing.
            if (this.SelectCommand is RoutedCommand)
            {
                ((RoutedCommand)this.SelectCommand).Execute(commandParameter, this);
            }
            else if (this.SelectCommand != null)
            {
                this.SelectCommand.Execute(commandParameter);
            }
        }

        private TimeSpan Interval { get; set; }

        private TimeSpan BigTickInterval { get; set; }

        private TimeSpan TextInterval { get; set; }

        protected void UpdateIntervals()
        {
            if (this.Scale > 0)
            {
                FormattedText text = GetFormattedText(TimeSpan.Zero.ToString());
                // Counts how many zero-time labels (width falling back to 50 when it measures
                // zero) fit across ViewportWidth and multiplies by 16 with the shift; e.g. 1000 /
                // 50 = 20, shifted gives 320.
                int segmentLength = (int)(ViewportWidth / (text.Width == 0 ? 50 : text.Width)) << 4;
                // ViewportWidth / Scale is the visible span in minutes, the same quantity OnRender
                // uses as duration; oneHour is that span times 60, which is the visible span in
                // seconds.
                double oneMinute = ViewportWidth / Scale;
                double oneHour = oneMinute * 60;

                // Example: ViewportWidth 1000, Scale 1000 gives 1 visible minute, 60 seconds,
                // below 320, so seconds spacing is chosen with fraction 60 / 320; with Scale 100
                // it is 600 seconds, not below, but 10 minutes is, so minute spacing is chosen.
                if (oneHour < segmentLength)
                {
                    SetIntervals(oneHour / segmentLength, TimeSpan.FromSeconds);
                    return;
                }
                else if (oneMinute < segmentLength)
                {
                    SetIntervals(oneMinute / segmentLength, TimeSpan.FromMinutes);
                    return;
                }
            }

            // Reached when Scale is not positive or the visible span is too long for seconds or
            // minutes spacing.
            this.Interval = TimeSpan.FromHours(1);
            this.BigTickInterval = TimeSpan.FromHours(5);
            this.TextInterval = TimeSpan.FromHours(10);
        }

        private void SetIntervals(Double time, Func<double, TimeSpan> func)
        {
            // The fraction times six, truncated, is the row, capped at the last row; 60 / 320 =
            // 0.1875 gives 1.125, so row 1 gives 2 s ticks, 10 s big ticks and 20 s labels.
            int i = Math.Min((int)(time * this.intervalCount), this.intervalCount - 1);
            this.Interval = func(this.intervals[i, 0]);
            this.BigTickInterval = func(this.intervals[i, 1]);
            this.TextInterval = func(this.intervals[i, 2]);
        }

        private Typeface GetTypeface()
        {
            return new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
        }

        private FormattedText GetFormattedText(string text, Typeface typeface = null)
        {
            // Uses the invariant culture and the control's font, size, foreground and DPI, so
            // labels measured in UpdateIntervals match those drawn in OnRender.
            return new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface ?? GetTypeface(), this.FontSize, this.Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // A zero-size control returns before any clip is pushed.
            if (this.RenderSize.Height == 0 || this.RenderSize.Width == 0)
            {
                return;
            }

            // Clip so ticks and labels near the ends stay inside the control.
            drawingContext.PushClip(new RectangleGeometry(new Rect(this.RenderSize)));
            drawingContext.DrawRectangle(this.Background, null, new Rect(this.RenderSize));

            // The background is already drawn; without a positive viewport and scale there is no
            // time range to divide up.
            if (this.ViewportWidth <= 0 || this.Scale <= 0)
            {
                return;
            }

            var pen = new Pen(this.BorderBrush, this.ScaleThickness);
            drawingContext.DrawLine(pen, new Point(0, this.RenderSize.Height - this.ScaleThickness), new Point(this.RenderSize.Width, this.RenderSize.Height - this.ScaleThickness));

            var timestamp = TimeSpan.FromMinutes(this.Offset / this.Scale);
            var duration = TimeSpan.FromMinutes(this.ViewportWidth / this.Scale);
            // The first tick comes from the Floor helper applied with the tick interval; each step
            // adds one tick interval until the end of the visible span.
            for (var time = timestamp.Floor(this.Interval, 1); time < timestamp + duration; time += this.Interval)
            {
                // Ticks map linearly across the width: start 10 min, duration 10 min, width 500 px
                // puts a tick at 12 min at x = 100.
                var x = (time.Ticks - timestamp.Ticks) * this.RenderSize.Width / duration.Ticks;
                // Big ticks are a quarter of the control height, other ticks an eighth.
                var height = this.RenderSize.Height / 4;
                if (time.IsMultipleOf(this.BigTickInterval))
                {
                    pen = new Pen(this.BorderBrush, this.BigTickThickness);
                }
                else
                {
                    pen = new Pen(this.BorderBrush, this.TickThickness);
                    height /= 2;
                }

                // The line is shifted left by half the pen width and stops one pen width above the
                // bottom.
                var pos = new Point(x - pen.Thickness / 2, this.RenderSize.Height - height);
                drawingContext.DrawLine(pen, pos, new Point(pos.X, this.RenderSize.Height - pen.Thickness));

                if (time.IsMultipleOf(this.TextInterval))
                {
                    var typeface = GetTypeface();
                    var text = GetFormattedText(time.ToString(), typeface);
                    // The label is centred on the tick and sits directly on top of it.
                    pos = new Point(x - text.Width / 2, this.RenderSize.Height - text.Height - height);
                    drawingContext.DrawText(text, pos);
                }
            }

            // Markers are re-placed on every render, so they follow changes to Offset,
            // ViewportWidth, Scale and size.
            this.UpdatePositions();

            drawingContext.Pop();
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // The press point is recorded even when no drag starts.
            this.dragOrigin = e.GetPosition(this);
            var hitTest = VisualTreeHelper.HitTest(this, this.dragOrigin);
            if (hitTest != null)
            {
                var bindingexpr = BindingOperations.GetBinding(hitTest.VisualHit, PositionProperty);
                // Only an object whose Position has a TwoWay binding starts a drag; other presses
                // are left unhandled.
                if (bindingexpr != null && bindingexpr.Mode == BindingMode.TwoWay)
                {
                    e.Handled = true;
                    this.dragObject = hitTest.VisualHit;
                    this.originalPosition = GetPosition(this.dragObject);
                    // When the control itself is hit, its Position jumps to the clicked point,
                    // then dragOrigin is moved to where the old position sits on screen, so later
                    // moves measured from there keep the value under the pointer.
                    if (this.dragObject == this)
                    {
                        SetPosition(this.dragObject, this.RenderPositionToPositionProperty(this.dragOrigin.X));
                        this.dragOrigin.X = this.PositionPropertyToRenderPosition(this.originalPosition);
                    }
                    this.ExecuteSelectCommand(GetSelectCommandParameter(this.dragObject));
                    // Capture keeps move and release events coming while the pointer is outside
                    // the control.
                    this.CaptureMouse();
                }
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (this.dragObject != null)
            {
                var point = e.GetPosition(this);
                var diff = point.X - this.dragOrigin.X;
                // A 5 px dead zone keeps a plain click from nudging the value; past it the pixel
                // distance is converted to Position units and clamped at zero, e.g. 20 px with
                // ViewportWidth 1000 and width 500 adds 40.
                if (Math.Abs(diff) > 5)
                {
                    SetPosition(this.dragObject, Math.Max(this.originalPosition + diff * this.ViewportWidth / this.RenderSize.Width, 0));
                }
            }
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            // Any button release ends a drag, whether or not one was in progress.
            this.dragObject = null;
            this.ReleaseMouseCapture();
        }

        /// <summary>
        /// Drag state shared by the three mouse handlers; dragObject stays null when no drag is
        /// running.
        /// </summary>
        private Point dragOrigin;
        private double originalPosition;
        private DependencyObject dragObject;
    }
}
