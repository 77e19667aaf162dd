/*
 * A horizontal bar of items that lays out item widths and, while the left button is held,
 * magnifies the items around the cursor. ResizeChildren sets each ContentPresenter container's
 * base width from an explicit Width, or from a share of the leftover width given by the
 * WidthProportion attached property. A mouse press captures the mouse and runs DoZoom, which
 * animates every container's width and the panel's left margin. Mouse moves repeat DoZoom with
 * zero-length animations, and release sets ZoomActive false, which animates everything back. The
 * two reused animation objects, begin, startOffset and computedZoom are shared across these calls.
 * Template parts PART_Panel and PART_Container must be found in OnApplyTemplate before layout or
 * zoom runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Weltezo.General.WpfControlLibrary.ZoomBar
{
    public class ZoomingBarChart : ItemsControl
    {
        /// <summary>
        /// PART_Panel; its Margin is animated to slide the items sideways during a zoom.
        /// </summary>
        ItemsPresenter panel;
        /// <summary>
        /// PART_Container; its width is the space shared out among items, and zoom positions are
        /// fractions of it.
        /// </summary>
        FrameworkElement container;

       
        public static readonly DependencyProperty WidthProportionProperty;

        public static readonly DependencyProperty CornerRadiusProperty;

        /// <summary>
        /// Reused for every DoZoom call; the mouse handlers change only their Duration.
        /// </summary>
        ThicknessAnimation thicknessAnimation = new ThicknessAnimation();
        DoubleAnimation widthAnimation = new DoubleAnimation();
        private static readonly Duration dynamicAnimateTime = new Duration(TimeSpan.FromSeconds(0));
        private static Duration smoothAnimateTime = new Duration(TimeSpan.FromSeconds(0.3));
        static ZoomingBarChart()
        {
            // Default 1.0 gives equal shares. A change looks for a ZoomingBarChart among the
            // visual parents through VisualTreeHelperExtended.FindVisualParent and, if one is
            // found, recomputes widths.
            ZoomingBarChart.WidthProportionProperty = DependencyProperty.RegisterAttached("WidthProportion", typeof(double),
                typeof(ZoomingBarChart), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsParentMeasure, OnWidthProportionPropertyChanged));

            ZoomingBarChart.CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius),
                typeof(ZoomingBarChart), new FrameworkPropertyMetadata(new CornerRadius(0), FrameworkPropertyMetadataOptions.AffectsMeasure));

            // Makes the theme style and template for this type apply, which is where the PART_
            // elements come from.
            ZoomingBarChart.DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoomingBarChart), new FrameworkPropertyMetadata(typeof(ZoomingBarChart)));
        }

        public ZoomingBarChart()
        {
            thicknessAnimation.Duration = dynamicAnimateTime;
            // HoldEnd keeps the zoomed margin and widths after each animation finishes, until
            // ResetZoom replaces them.
            thicknessAnimation.FillBehavior = FillBehavior.HoldEnd;

            widthAnimation.Duration = dynamicAnimateTime;
            widthAnimation.FillBehavior = FillBehavior.HoldEnd;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            panel = Template.FindName("PART_Panel", this) as ItemsPresenter;
            container = Template.FindName("PART_Container", this) as FrameworkElement;
        }

        public static double GetWidthProportion(DependencyObject obj)
        {
            return (double)obj.GetValue(WidthProportionProperty);
        }

        public static void SetWidthProportion(DependencyObject obj, double value)
        {
            obj.SetValue(WidthProportionProperty, value);
        }


        static void OnWidthProportionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ZoomingBarChart zoomingBarChart = VisualTreeHelperExtended.FindVisualParent<ZoomingBarChart>(sender);
            if (zoomingBarChart != null)
                zoomingBarChart.ResizeChildren();
        }



        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        bool zoomActive;
        /// <summary>
        /// The setter acts only on a real change, and switching to false starts ResetZoom, so a
        /// release without an earlier press does nothing.
        /// </summary>
        protected bool ZoomActive
        {
            get
            {
                return zoomActive;
            }
            private set
            {
                if (zoomActive != value)
                {
                    zoomActive = value;

                    if (!zoomActive)
                        ResetZoom();
                }
            }
        }


        /// <summary>
        /// Magnification applied to every item width while zooming.
        /// </summary>
        const double constZoom = 2.0;
        double startOffset;
        double computedZoom;


        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            ResizeChildren();
            // RectangleGeometry takes radiusX and radiusY, so CornerRadius.TopLeft becomes the
            // horizontal radius and TopRight the vertical radius of all four corners.
            container.Clip = new RectangleGeometry(new Rect(container.RenderSize), CornerRadius.TopLeft, CornerRadius.TopRight);
        }


        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            ResizeChildren();
        }


        void ResizeChildren()
        {
            // Before the containers are generated, ContainerFromItem has no container to return,
            // so sizing waits until this status is reached.
            if (this.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                double totalProportion = 0;
                double totalWidths = 0;

                Dictionary<ContentPresenter, double> elements = new Dictionary<ContentPresenter, double>();

                if (Items != null)
                {
                    foreach (object child in Items)
                    {
                        ContentPresenter cp = ItemContainerGenerator.ContainerFromItem(child) as ContentPresenter;

                        if (cp != null)
                        {
                            // Drops any zoom animation and the local width, so cp.Width then shows
                            // only a width from a style or template.
                            cp.BeginAnimation(WidthProperty, null, HandoffBehavior.SnapshotAndReplace);
                            cp.ClearValue(WidthProperty);

                            double proportion = GetWidthProportion(cp);

                            if (!double.IsNaN(cp.Width))
                            {
                                totalWidths += cp.Width;
                                // A width from a style or template is turned into a local value
                                // and counted as fixed space.
                                cp.Width = cp.Width;
                            }
                            else if (!double.IsNaN(proportion) && proportion >= 0)
                            {
                                // A proportion of zero still takes part but gets zero width. A NaN
                                // or negative proportion falls through to the first visual child
                                // of the container.
                                totalProportion += proportion;
                                elements[cp] = proportion;
                            }
                            else if (VisualTreeHelper.GetChildrenCount(cp) > 0)
                            {
                                FrameworkElement fe = VisualTreeHelper.GetChild(cp, 0) as FrameworkElement;

                                if (fe != null)
                                {
                                    if (!double.IsNaN(fe.Width))
                                    {
                                        totalWidths += fe.Width;
                                        cp.Width = fe.Width;
                                    }
                                    else
                                    {
                                        double proportion2 = GetWidthProportion(fe);

                                        if (!double.IsNaN(proportion2) && proportion2 >= 0)
                                        {
                                            totalProportion += proportion2;
                                            elements[cp] = proportion2;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


                if (totalProportion > 0)
                {
                    // Example: a container 600 wide, one fixed item of 100 and proportions 1 and 2
                    // give (600 - 100) / 3 ≈ 166.7, so the widths are about 166.7 and 333.3. When
                    // the fixed widths exceed the container, the unit is clamped to 0.
                    double unitWidth = Math.Max(0, (container.RenderSize.Width - totalWidths) / totalProportion);

                    foreach (KeyValuePair<ContentPresenter, double> kvp in elements)
                        kvp.Key.Width = kvp.Value * unitWidth;
                }
            }
        }

        /// <summary>
        /// Positions are fractions of the container width. The first call after a reset records the
        /// press point as startOffset.
        /// </summary>
        void DoZoom(MouseEventArgs e)
        {
            // calculate offset
            if (begin)
            {
                begin = false;
                startOffset = GetMousePostitionInContainer(e);
                computedZoom = constZoom;
            }

            // The focus follows the drag at 1/computedZoom of its speed. Example: a start of 0.5
            // and a mouse at 0.7 with zoom 2 give a focus of 0.6.
            double centerOffset = (GetMousePostitionInContainer(e) - startOffset) / computedZoom + startOffset;

            double subWidths = 0;
            double prevPop = 0;

            foreach (object child in Items)
            {
                FrameworkElement cp = ItemContainerGenerator.ContainerFromItem(child) as FrameworkElement;
                double currWidth = (double)cp.GetAnimationBaseValue(WidthProperty);

                // Items with no positive base width are skipped and do not advance prevPop.
                if (double.IsNaN(currWidth) || currWidth <= 0)
                    continue;
                
                double popSize = currWidth / container.ActualWidth;
                double currentEnd = prevPop + popSize;

                // The first factor is the part of a normal curve centred on the focus, with
                // deviation 0.05, that falls on this item's span. Dividing by popSize^1.35 favours
                // narrow items. Example: a span of 0.1 centred on the focus gives about 0.683 *
                // 0.1 / 0.0447 ≈ 1.53.
                double difference = AreaUnderNormalBetweenLimits(prevPop - centerOffset, currentEnd - centerOffset, 0.05) * 0.1 / Math.Pow(popSize, 1.35);

                double addedZoomWidth = 0;
                widthAnimation.To = CalculateNewDesiredWidth(cp, difference, 0, out addedZoomWidth);

                // Width added left of the focus must be removed through the margin. An item
                // holding the focus counts only the part of its added width that lies left of the
                // focus.
                if (currentEnd < centerOffset)
                {
                    subWidths += addedZoomWidth;
                }
                else if (currentEnd >= centerOffset && prevPop < centerOffset)
                {
                    subWidths += addedZoomWidth * ((centerOffset - prevPop) / popSize);
                }


                cp.BeginAnimation(WidthProperty, widthAnimation, HandoffBehavior.SnapshotAndReplace);
                
                prevPop = currentEnd;
            }

            subWidths *= computedZoom;

            // Scaling by computedZoom moves the start point from startOffset·W to
            // startOffset·W·zoom. Subtracting startOffset·W·(zoom−1) and the added widths keeps
            // the content under the press point roughly fixed.
            thicknessAnimation.To = new Thickness(-subWidths - startOffset * container.ActualWidth * (computedZoom - 1), 0, 0, 0);
            panel.BeginAnimation(MarginProperty, thicknessAnimation, HandoffBehavior.SnapshotAndReplace);
        }

        double GetMousePostitionInContainer(MouseEventArgs e)
        {
            // Maps 0..ActualWidth onto -0.004..1.004, so the edge items can also be centred.
            return e.GetPosition(container).X / container.ActualWidth * 1.008 - 0.004;
        }

        static double AreaUnderNormalBetweenLimits(double x1, double x2, double dev)
        {
            // Because Erf returns the standard normal distribution function, this difference is
            // the probability mass between x1 and x2 for deviation dev.
            return Erf(x2 / dev) - Erf(x1 / dev);
        }

        static double Erf(double x)
        {
            // constants
            double a1 = 0.254829592;
            double a2 = -0.284496736;
            double a3 = 1.421413741;
            double a4 = -1.453152027;
            double a5 = 1.061405429;
            double p = 0.3275911;

            // Save the sign of x
            double sign = 1.0;
            if (x < 0)
                sign = -1.0;
            // Scaling by √2 and returning 0.5·(1 + sign·y) gives the normal cumulative
            // distribution Φ(x), not erf itself.
            x = Math.Abs(x) / Math.Sqrt(2.0);

            // A&S formula 7.1.26
            double t = 1.0 / (1.0 + p * x);
            double y = 1.0 - (((((a5 * t + a4) * t) + a3) * t + a2) * t + a1) * t * Math.Exp(-x * x);

            return 0.5 * (1.0 + sign * y);
        }

        

        

        void ResetChildZooms()
        {
            foreach (object child in Items)
            {
                FrameworkElement fe = ItemContainerGenerator.ContainerFromItem(child) as FrameworkElement;

                if (fe != null)
                    fe.BeginAnimation(WidthProperty, MakeResetWidthAnimation(fe), HandoffBehavior.SnapshotAndReplace);
            }
        }


        double CalculateNewDesiredWidth(UIElement element, double factor, double min, out double addedWidth)
        {
            double width = (double)element.GetAnimationBaseValue(WidthProperty);

            // Items far from the focus get a factor near 0, which is clamped so they shrink to at
            // most 80% of their base width before the zoom multiplier.
            factor = Math.Max(0.8, factor);

            width = Math.Max(min, width * factor);

            // Reports the change before magnification; DoZoom multiplies the sum by computedZoom
            // later.
            addedWidth = width - (double)element.GetAnimationBaseValue(WidthProperty);

            return width * computedZoom;
        }

        static DoubleAnimation MakeResetWidthAnimation(FrameworkElement button)
        {
            return new DoubleAnimation()
            {
                Duration = smoothAnimateTime,
                FillBehavior = FillBehavior.Stop,
                From = button.ActualWidth,
            };
        }


        void ResetZoom()
        {
            ResetChildZooms();

            ThicknessAnimation ta = new ThicknessAnimation();
            ta.Duration = smoothAnimateTime;
            ta.FillBehavior = FillBehavior.Stop;
            ta.From = panel.Margin;
            panel.BeginAnimation(MarginProperty, ta, HandoffBehavior.SnapshotAndReplace);

            // The next press records a new startOffset.
            begin = true;
        }

        bool begin = true;

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            ZoomActive = true;
            // SubTree capture keeps mouse moves and the release reaching this control while the
            // pointer is outside it.
            Mouse.Capture(this, CaptureMode.SubTree);
            // The first step of a press eases in over 0.3 seconds, while later moves use zero
            // duration so the bar follows the cursor at once.
            thicknessAnimation.Duration = smoothAnimateTime;
            widthAnimation.Duration = smoothAnimateTime;
            DoZoom(e);
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            Mouse.Capture(null);
            ZoomActive = false;
            base.OnPreviewMouseLeftButtonUp(e);
        }


        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (ZoomActive)
            {
                thicknessAnimation.Duration = dynamicAnimateTime;
                widthAnimation.Duration = dynamicAnimateTime;
                DoZoom(e);
            }

            base.OnMouseMove(e);
        }
    }
}
