/*
 * Draws a symbol for a DirectionInfo as white fading lines or rings plus filled arrows, all in one
 * lazily created DrawingVisual child. Setting Direction moves a weak PropertyChanged subscription
 * from the old object to the new one and redraws, so edits to the current object also trigger a
 * redraw. ArrangeOverride must run before anything is drawn: it builds ContainerTransform and
 * RenderBounds, which Render reads, and Render returns early while RenderBounds has no area.
 * Render works on the dispatcher thread, re-posting itself there when called from elsewhere, and
 * each call replaces the whole drawing.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Weltezo.Titan.PixelMapper.Info.Direction;

namespace Weltezo.Screens.Touch.Controls
{
    public class DirectionVisualiser : System.Windows.Controls.Control
    {
        public DirectionVisualiser()
        {
            // Lines are drawn far past the drawing area (y from -3 to 3), and this clip cuts them
            // to the control.
            ClipToBounds = true;
        }
        
        #region Direction (DependencyProperty)
        
        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register("Direction", typeof(DirectionInfo), typeof(DirectionVisualiser), new FrameworkPropertyMetadata(null, OnDirectionChanged));
        public DirectionInfo Direction { get { return (DirectionInfo)GetValue(DirectionProperty); } set { SetValue(DirectionProperty, value); } }
        private static void OnDirectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DirectionVisualiser sender = (DirectionVisualiser)d;
            DirectionInfo oldValue = (DirectionInfo)e.OldValue;
            DirectionInfo newValue = sender.Direction;
            sender.OnDirectionChanged(oldValue, newValue);
        }
        protected virtual void OnDirectionChanged(DirectionInfo oldDirection, DirectionInfo newDirection)
        {
            // The weak manager keeps the subscription from holding this control alive through the
            // DirectionInfo; removing it from the old value stops redraws for an object no longer
            // shown.
            if (oldDirection != null)
                WeakEventManager<DirectionInfo, Menus.ActionParameterChangedEventArgs>.RemoveHandler(oldDirection, "PropertyChanged", direction_PropertyChanged);

            if (newDirection != null)
                WeakEventManager<DirectionInfo, Menus.ActionParameterChangedEventArgs>.AddHandler(newDirection, "PropertyChanged", direction_PropertyChanged);

            this.Render();
        }

        #endregion
        
        /// <summary>
        /// Fires for any property change on the current Direction; thread handling is left to
        /// Render's dispatcher check.
        /// </summary>
        private void direction_PropertyChanged(object sender, Menus.ActionParameterChangedEventArgs e)
        {
            this.Render();
        }
        
        /// <summary>
        /// Reports Size.Empty as the desired size; the drawing is sized entirely in ArrangeOverride
        /// from the final size.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            return Size.Empty;
        }
        
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Fit around the outside instead of around the inside
            var outsideSize = Math.Max(finalSize.Width, finalSize.Height);

            // Calculate the transform to convert to fixed size drawing units
            double xOffset = 0;
            double yOffset = 0;
            // Centres the square on the shorter side. Example: 200 wide by 100 high gives
            // outsideSize 200 and yOffset -100 + 50 = -50, so drawing y 0.25 to 0.75 lands on the
            // visible 0 to 100 pixels.
            if (finalSize.Width > finalSize.Height)
            {
                yOffset = -0.5 * outsideSize + finalSize.Height / 2.0;
            }
            else
            {
                xOffset = -0.5 * outsideSize + finalSize.Width / 2.0;
            }
            // Maps one drawing unit to outsideSize pixels, so all geometry in Render is laid out
            // in a unit square, of which only the band along the shorter side is visible.
            this.ContainerTransform = new MatrixTransform(outsideSize, 0, 0, outsideSize, xOffset, yOffset);

            // Work out the bounds of our rendering area
            this.RenderBounds = new Rect(0, 0, finalSize.Width / outsideSize, finalSize.Height / outsideSize);

            // Redraws on every arrange, because the transform and bounds have just changed.
            this.Render();
            return finalSize;
        }
        
        /// <summary>
        /// Set by ArrangeOverride; before the first arrange it is null, but Render exits on the
        /// empty default RenderBounds before pushing it.
        /// </summary>
        public Transform ContainerTransform { get; set; }

        /// <summary>
        /// Visible width and height as fractions of outsideSize, so the longer side is 1; 200 by
        /// 100 gives 1 by 0.5. Convert uses these to place origins.
        /// </summary>
        public Rect RenderBounds { get; set; }
        
        private void Render()
        {
            // Drawing touches the DrawingVisual, so off-thread calls are re-posted to the
            // dispatcher below instead of drawing here.
            if (this.Dispatcher.CheckAccess())
            {
                // Zero before the first arrange or at zero size; nothing is drawn and the previous
                // drawing stays.
                if (this.RenderBounds.Width <= 0)
                    return;
                if (this.RenderBounds.Height <= 0)
                    return;

                // Random direction: two crossing arrow paths, shifted down 0.2 units.
                if (this.Direction is RandomDirectionInfo)
                {
                    using (var context = this.Visual.RenderOpen())
                    {
                        var clockwiseGeometry = Geometry.Parse("M0, 0 L0.35,0 0.9,0.6 1.2,0.6 1.2,0.5 1.4,0.7 1.2,0.9 1.2,0.8 0.85,0.8 0.3,0.2 0,0.2 z");
                        var antiClockwiseGeometry = Geometry.Parse("M0, 0.8 L0.35,0.8 0.9,0.2 1.2,0.2 1.2,0.3 1.4,0.1 1.2,-0.1 1.2,0 0.85,0 0.3,0.6 0,0.6 z");

                        // Each Push needs a matching Pop before the context closes; here two
                        // pushes, two pops.
                        context.PushTransform(this.ContainerTransform);
                        context.PushTransform(new TranslateTransform(0, 0.2));
                        this.DrawArrow(context, clockwiseGeometry);
                        this.DrawArrow(context, antiClockwiseGeometry);
                        context.Pop();
                        context.Pop();
                    }
                }
                else if (this.Direction is EndsInLinearDirectionInfo)
                {
                    using (var context = this.Visual.RenderOpen())
                    {
                        // Arrow from x 0 to 0.5 pointing along +x, centred on y 0; DrawArrow
                        // scales it to 0.35 units long.
                        var arrowGeometry = Geometry.Parse("M0,-0.1 L0.3,-0.1 0.3,-0.2 0.5,0 0.3,0.2 0.3,0.1 0,0.1 z");

                        context.PushTransform(this.ContainerTransform);

                        // Origin at the left edge, vertically centred in the unit square.
                        context.PushTransform(new TranslateTransform(0, 0.5));

                        // Four line pairs at x = 0, 1/6, 2/6 and 3/6, mirrored about the origin (i
                        // = 0 draws the same line twice), fading outward.
                        var numLines = 4;
                        for (var i = 0; i < numLines; i++)
                        {
                            var x = i / 6.0;
                            var pen = DirectionVisualiser.GetPenForIndex(numLines, i);
                            context.DrawLine(pen, new Point(x, -3), new Point(x, 3));
                            context.DrawLine(pen, new Point(-x, -3), new Point(-x, 3));
                        }
                        this.DrawArrow(context, arrowGeometry);

                        context.Pop();

                        // The same pattern at the right edge, turned 180 degrees so its arrow
                        // points back towards the left one: the two arrows point inward from both
                        // ends.
                        context.PushTransform(new TranslateTransform(1.0, 0.5));
                        context.PushTransform(new RotateTransform(180));
                        for (var i = 0; i < numLines; i++)
                        {
                            var x = i / 6.0;
                            var pen = DirectionVisualiser.GetPenForIndex(numLines, i);
                            context.DrawLine(pen, new Point(x, -3), new Point(x, 3));
                            context.DrawLine(pen, new Point(-x, -3), new Point(-x, 3));
                        }
                        this.DrawArrow(context, arrowGeometry);

                        context.Pop();
                        context.Pop();

                        context.Pop();
                    }
                }
                else
                {
                    // Defaults used when Direction is none of the types tested below, null
                    // included: origin at the top-left corner and no rotation.
                    var rotationPoint = new Point();
                    double rotationAngle = 0;
                    var circle = false;
                    if (this.Direction is OriginDirectionInfo)
                    {
                        var direction = this.Direction as OriginDirectionInfo;

                        // Origin X and Y are mapped into the visible band; see Convert.
                        rotationPoint = new Point(this.Convert(direction.X, this.RenderBounds.Width), this.Convert(direction.Y, this.RenderBounds.Height));
                        if (direction is LinearDirectionInfo linearInfo)
                        {
                            // RotateTransform takes degrees and turns both the lines and the
                            // arrows about the origin.
                            rotationAngle = linearInfo.Angle;
                        }
                        if (direction is RadialDirectionInfo)
                        {
                            circle = true;
                            // Radial directions get rings instead of lines, and the extra 45
                            // degrees puts their four arrows on the diagonals.
                            rotationAngle += 45;
                        }
                    }
                    else if (this.Direction is ForwardsDirectionInfo)
                    {
                        // Forwards and backwards draw unrotated horizontal arrows from the left or
                        // right edge centre.
                        rotationPoint = new Point(0, 0.5);
                    }
                    else if (this.Direction is BackwardsDirectionInfo)
                    {
                        rotationPoint = new Point(1, 0.5);
                    }

                    using (var context = this.Visual.RenderOpen())
                    {
                        var arrowGeometry = Geometry.Parse("M0,-0.1 L0.3,-0.1 0.3,-0.2 0.5,0 0.3,0.2 0.3,0.1 0,0.1 z");

                        context.PushTransform(this.ContainerTransform);
                        context.PushTransform(new TranslateTransform(rotationPoint.X, rotationPoint.Y));
                        context.PushTransform(new RotateTransform(rotationAngle));

                        // Five rings of radius 1/6 to 5/6, or five line pairs, with alphas 150,
                        // 120, 90, 60 and 30 from GetPenForIndex.
                        var numLines = 5;
                        if (circle)
                        {
                            for (var i = 0; i < numLines; i++)
                            {
                                var radius = (i + 1.0) / 6.0;
                                context.DrawEllipse(null, DirectionVisualiser.GetPenForIndex(numLines, i), new Point(), radius, radius);
                            }
                        }
                        else
                        {
                            for (var i = 0; i < numLines; i++)
                            {
                                var x = i / 6.0;
                                var pen = DirectionVisualiser.GetPenForIndex(numLines, i);
                                context.DrawLine(pen, new Point(x, -3), new Point(x, 3));
                                context.DrawLine(pen, new Point(-x, -3), new Point(-x, 3));
                            }
                        }

                        // One arrow along +x and one turned 180 degrees; radial directions add two
                        // more at 90 and 270 degrees.
                        this.DrawArrow(context, arrowGeometry);

                        context.PushTransform(new RotateTransform(180));
                        this.DrawArrow(context, arrowGeometry);
                        context.Pop();

                        if (circle)
                        {
                            context.PushTransform(new RotateTransform(90));
                            this.DrawArrow(context, arrowGeometry);
                            context.Pop();
                            context.PushTransform(new RotateTransform(270));
                            this.DrawArrow(context, arrowGeometry);
                            context.Pop();
                        }

                        // Pops rotation, translation and container transform in reverse order of
                        // pushing.
                        context.Pop();
                        context.Pop();
                        context.Pop();
                    }
                }
            }
            else
            {
                // BeginInvoke queues the redraw and returns at once, so the caller does not wait
                // for it.
                this.Dispatcher.BeginInvoke(new Action(this.Render));
            }
        }

        /// <summary>
        /// Scales a 0 to 1 coordinate about 0.5 by the visible fraction. Example: value 0 with max
        /// 0.5 gives 0.5 * -0.5 + 0.5 = 0.25, the top of the visible band in the arrange example;
        /// value 1 gives 0.75.
        /// </summary>
        private double Convert(double value, double max)
        {
            return max * (value - 0.5) + 0.5;
        }

        /// <summary>
        /// White pen 0.01 drawing units wide, with alpha falling from 150 at i = 0 by 150/max per
        /// step; max 4 gives 150, 112, 75, 37 after the byte cast truncates.
        /// </summary>
        private static Pen GetPenForIndex(int max, int i)
        {
            return new Pen(new SolidColorBrush(Color.FromArgb((byte)(((max - i) / (double)max)*150), byte.MaxValue, byte.MaxValue, byte.MaxValue)), 0.01);
        }

        /// <summary>
        /// Arrows are filled with Foreground and have no outline; the 0.7 scale shrinks them about
        /// the current origin.
        /// </summary>
        private void DrawArrow(DrawingContext dc, System.Windows.Media.Geometry geometry)
        {
            dc.PushTransform(new ScaleTransform(0.7, 0.7));
            dc.DrawGeometry(this.Foreground, null, geometry);
            dc.Pop();
        }
        
        /// <summary>
        /// Created on first read and registered with AddVisualChild, so it renders as this
        /// control's only child.
        /// </summary>
        protected DrawingVisual Visual
        {
            get
            {
                if (this.visual == null)
                {
                    this.visual = new DrawingVisual();
                    this.AddVisualChild(visual);
                }
                return this.visual;
            }
        }
        
        private DrawingVisual visual = null;
        
        /// <summary>
        /// 0 until Visual is first read, so layout sees no child before anything has been drawn.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                if (this.visual != null)
                {
                    return 1;
                }
                return 0;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index >= this.VisualChildrenCount)
                throw new IndexOutOfRangeException();

            return this.visual;
        }
    }
}
