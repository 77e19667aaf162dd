using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Weltezo.Titan.PixelMapper.Engine;
using Weltezo.Titan.PixelMapper.Mapper;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Acw.Titan.PixelMapper;

namespace Weltezo.Titan.PixelMapper.WpfRenderer
{
    /// <summary>
    /// PixelMapViewer provides a WPF UIElement that can be embedded into xaml to display a Titan Fixture and all it's effect capabilities.
    /// 
    /// Please reference BeamgramViewer as a model to understand how this control works.
    /// </summary>
    public class PixelMapViewer : FrameworkElement
    {
        #region Members

        private AutoPixelRenderer renderer;

        #region Constructors

        public PixelMapViewer()
        {
            //Init PixelMap
            Engine = new EffectEngine();

            //Visuals
            VisualContainer = new ContainerVisual();

            //Init Drawing components
            EffectVisual = new PixelMapEffectVisual();
            // The engine is attached before the renderers exist, which matches the visual tree
            // renderer being the initial mode.
            EffectVisual.Element = Engine;
            // In the constructor this still reads the default null. Later values are passed on
            // through OnPropertyChanged.
            EffectVisual.ImageFetcher = GraphicsSource;
            VisualContainer.Children.Add(EffectVisual);

            AddVisualChild(VisualContainer);

            //Init renderers
            InitaliseRenders();

            // Frame rendering is driven only by visibility. The control does no per-frame work
            // while hidden.
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(PixelMapViewer_IsVisibleChanged);
        }

        private void InitaliseRenders()
        {
            renderer = new AutoPixelRenderer(EffectVisual, Engine);
        }

        #endregion

        #region Visibility

        private void PixelMapViewer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                Start();
            }
            else
            {
                Stop();
            }
        }

        #endregion

        public void Start()
        {
            // Removing before adding keeps the handler subscribed at most once, however often
            // Start is called.
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            CompositionTarget.Rendering += CompositionTarget_Rendering;
        }

        public void Stop()
        {
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
        }

        #region Drawing / Animation event
        
        /// <summary>
        /// The event arguments carry the frame time, so every element on screen animates from the
        /// same clock.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            //Update (Dynamic Effects)
            CurrentRender.Render(((RenderingEventArgs)e).RenderingTime);
        }
        #endregion

        #endregion

        #region Data Providers


        public EffectEngine Engine { get; set; }
        #endregion

        #region Dependency Properties

        /// <summary>
        /// Identifies this render targets effect to display
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(EffectInfo), typeof(PixelMapViewer), new UIPropertyMetadata(null, OnEffectChanged));
        /// <summary>
        /// A dependency property wrapper to DPI aware real height for viewer control.
        /// 
        /// This allows us to render PixelMapViewer to DPI level - in any sane environment we would use a double of actual pixel device height, however this is controlled by a DPI scaler in the caller control, meaning the 'actual' height as this UIElement sees does fit the screens recorded height.
        /// </summary>
        public static readonly DependencyProperty RealHeightProperty = DependencyProperty.Register("RealHeight", typeof(double), typeof(PixelMapViewer), new UIPropertyMetadata(0.0, OnViewSizeChanged));
        /// <summary>
        /// A dependency property wrapper to DPI aware real width for viewer control. <see cref="RealHeightProperty"/>
        /// </summary>
        public static readonly DependencyProperty RealWidthProperty = DependencyProperty.Register("RealWidth", typeof(double), typeof(PixelMapViewer), new UIPropertyMetadata(0.0, OnViewSizeChanged));
        /// <summary>
        /// A dependency property wrapper to <seealso cref="PixelMapViewerRenderers"/> for render method to use.
        /// </summary>
        public static readonly DependencyProperty RendererProperty = DependencyProperty.Register("Renderer", typeof(PixelMapViewerRenderers), typeof(PixelMapViewer), new UIPropertyMetadata(PixelMapViewerRenderers.Auto, OnRendererChanged));


        /// <summary>
        /// Identifies the <see cref="ElementSelected"/> routed event. 
        /// </summary>
        public static readonly RoutedEvent ElementSelectedEvent = EventManager.RegisterRoutedEvent("ElementSelected", RoutingStrategy.Bubble, typeof(ElementSelectedEventHandler), typeof(PixelMapViewer));


        #region Propertises
        

        /// <summary>
        /// Gets or sets the EffectElement this viewer displays.
        /// </summary>
        public EffectInfo Source
        {
            get { return (EffectInfo)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public double RealHeight
        {
            get { return (double)GetValue(PixelMapViewer.RealHeightProperty); }
            set { this.SetValue(PixelMapViewer.RealHeightProperty, value); }
        }
        public double RealWidth
        {
            get { return (double)GetValue(PixelMapViewer.RealWidthProperty); }
            set { SetValue(PixelMapViewer.RealWidthProperty, value); }
        }

        public PixelMapViewerRenderers Renderer
        {
            get { return (PixelMapViewerRenderers)GetValue(RendererProperty); }
            set { SetValue(RendererProperty, value); }
        }

        private IPixelViewerMapRenderer CurrentRender { get { return renderer; } }

        #endregion

        #endregion

        #region Drawing Components

        private PixelMapEffectVisual EffectVisual { get; set; }

        #endregion

        #region Visual Styles

        private ContainerVisual VisualContainer { get; set; }

        /// <summary>
        /// Gets or sets an affine transform to shift and scale all the elements.
        /// </summary>
        protected Transform ContainerTransform
        {
            get { return VisualContainer.Transform; }
            set { VisualContainer.Transform = value; }
        }

        #endregion

        #region Visual Interfaces

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
                throw new ArgumentOutOfRangeException("index", index, "Only one visual child");

            return VisualContainer;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        #endregion

        #region Layout Engine
        /// <summary>
        /// Scale the visual to the available space proportionally to the smallest window axis.
        /// Center the visual in the available space.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The larger side is used, so the unit square covers the whole area and overflows
            // along the shorter side. For example, at 400 by 200 the scale is 400 and offsetY =
            // -200 + 100 = -100, which centres the square vertically.
            double scale = Math.Max(finalSize.Width, finalSize.Height);

            double offsetX = 0;
            double offsetY = 0;

            if (finalSize.Width > finalSize.Height)
                offsetY = -0.5 * scale + finalSize.Height / 2;
            else
                offsetX = -0.5 * scale + finalSize.Width / 2;

            ContainerTransform = new MatrixTransform(scale, 0, 0, scale, offsetX, offsetY);

            return finalSize;
        }
        #endregion

        #region Element Interaction

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Hit testing covers the whole visual tree. A hit that is not an element visual passes
            // null on to the renderer.
            HitTestResult hit = VisualTreeHelper.HitTest(this, Mouse.GetPosition(this));
            // A click that hits nothing raises no selection event.
            if (hit != null)
            {
                PixelMapElementVisual hitElement = hit.VisualHit as PixelMapElementVisual;
                
                //Raise event so owning control can do something with what ever has been sent
                OnElementSelected( CurrentRender.Selected( hitElement ));
            }

            base.OnMouseLeftButtonDown(e);
        }

        #region PixelMapElementSelected

        public class EffectElementSelectedEventArgs : RoutedEventArgs
        {
            public EffectInfoBase Item { get; set; }
        }

        public delegate void ElementSelectedEventHandler(object sender, EffectElementSelectedEventArgs e);

        public event ElementSelectedEventHandler ElementSelected
        {
            add { AddHandler(ElementSelectedEvent, value); }
            remove { RemoveHandler(ElementSelectedEvent, value); }
        }

        protected virtual void OnElementSelected(ElementInfo item)
        {
            this.RaiseElementSlected(item);
        }

        private void RaiseElementSlected(ElementInfo item)
        {
            // The event carries the viewer itself as Source.
            RaiseEvent(new EffectElementSelectedEventArgs { Item = item, RoutedEvent = ElementSelectedEvent, Source = this });
            
        }
        #endregion
        #endregion

        #region Image Visual Properties

        /// <summary>
        /// Identifies the <see cref="GraphicsSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty GraphicsSourceProperty = DependencyProperty.Register("GraphicsSource", typeof(IPixelMapperGraphic), typeof(PixelMapViewer), new UIPropertyMetadata(null));

        #region Properites


        /// <summary>
        /// Gets or sets the image that will be rendered as an alpha mask onto the pixels canvas.
        /// </summary>
        public IPixelMapperGraphic GraphicsSource
        {
            get { return (IPixelMapperGraphic)GetValue(PixelMapViewer.GraphicsSourceProperty); }
            set { SetValue(PixelMapViewer.GraphicsSourceProperty, value); }
        }
        #endregion

        #endregion //Image Visual Properties

        #region Property Binding

        #region Sources

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == GraphicsSourceProperty)
            {
                UpdateChildIPixelMapperGraphic();
            }
        }

        /// <summary>
        /// Call to update the renderers with a new IPixelMapGraphic source for other render passes.
        /// </summary>
        private void UpdateChildIPixelMapperGraphic()
        {
            // A null graphics source is never forwarded, so clearing the property leaves the
            // renderers with the previous source.
            if (GraphicsSource != null)
            {
                //update visual child
                EffectVisual.ImageFetcher = GraphicsSource;

                //update auto renderer- that will update both the sub renderers using this same image fetcher, which will come to be a common shared type eventually.
                renderer.GraphicsSource = GraphicsSource;
            }
        }

        #endregion
        #endregion

        #region Callbacks

        #region Effect Rendering

        private static void OnEffectChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((PixelMapViewer)sender).OnEffectChanged(e);
        }

        private static void OnViewSizeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((PixelMapViewer)sender).OnSizeChanged(e);
        }

        private void OnSizeChanged(DependencyPropertyChangedEventArgs e)
        {
            // The bitmap is only resized once both dimensions are positive, because a zero-sized
            // bitmap cannot be created. Fractional sizes are truncated.
            if (RealHeight > 0 && RealWidth > 0)
            {
                ((AutoPixelRenderer)CurrentRender).SetRenderSize(PixelMapViewerRenderers.PixelMapRenderer, (int)RealWidth, (int)RealHeight);
            }
        }

        private void OnEffectChanged(DependencyPropertyChangedEventArgs e)
        {
            // The effect goes into the shared engine; the renderer's per-frame check picks up the
            // switch to the bitmap renderer if it has animations.
            Engine.Effect = Source;
        }

        #endregion

        #region Render Mode

        private static void OnRendererChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((PixelMapViewer)sender).OnRendererChanged(e);
        }

        /// <summary>
        /// A renderer value set here turns off automatic switching in the auto renderer; Auto turns
        /// it on again.
        /// </summary>
        private void OnRendererChanged(DependencyPropertyChangedEventArgs e)
        {
            ((AutoPixelRenderer)CurrentRender).SetRenderer((PixelMapViewerRenderers)e.NewValue);
        }

        #endregion

        #endregion
    }


}
