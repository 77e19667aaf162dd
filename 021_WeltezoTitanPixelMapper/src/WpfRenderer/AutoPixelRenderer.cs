using System;
using System.Windows.Media;
using Weltezo.Acw.Titan.PixelMapper;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Engine;
using Weltezo.Titan.PixelMapper.Mapper;
using System.Collections.Generic;

namespace Weltezo.Titan.PixelMapper.WpfRenderer
{
    /// <summary>
    /// AutoPixelRenderer is a wrapper around two render engines for pixel map display. The PixelMapViewerRenderer and PixelMapRenderer.
    /// 
    /// Displaying a PixelMap maybe can be achieved using many methods. This library used to create a large WPF visual of all the pixel map elements and use the visual tree to paint it to the screen. However with large complex maps of 100,000+ pixels this could bring the PixelMapMapper display engine to a halt. This replaced with a new Pixel Render class that pushes the effect into a pixel map, providing a high of quality effect, that remains smooth in the old cases a very large MAP from one effect element would slow performance.
    /// 
    /// This can't be used universally as it need to compile masks and apply other per pixel complex math in place of WPF.
    /// 
    /// Each render contains a Visual, that can be assigned to the owning UI window.
    /// 
    /// The two approaches each have their own pros and cons.
    /// 
    /// - PixelMapRenderer is super speedy with very large maps, and handles complex systems of effects like wrapping. 
    /// However this render path is slower to render when there are only single effects and simple effects.
    /// 
    /// - PixelMapViewerRenderer is a lot more CPU efficient for smaller maps, but gets super slow as the pixel count is high.
    /// 
    /// AutoPixelRenderer will switch renders based on the pixel map being applied automatically.
    /// </summary>
    internal class AutoPixelRenderer : IPixelViewerMapRenderer
    {
        public const PixelMapViewerRenderers renderType = PixelMapViewerRenderers.Auto;

        /// <summary>
        /// Hold this renderers state mode based on effect Source
        /// </summary>
        private PixelMapViewerRenderers currentRenderer;
        /// <summary>
        /// Register and map render modes WHICH MUST BE PROVIDED BY THIS CLASS
        /// </summary>
        private IDictionary<PixelMapViewerRenderers, IPixelViewerMapRenderer> renderers;

        private EffectEngine Engine;

        /// <summary>
        /// Create and internal renders with shared visuals and engine processor
        /// </summary>
        /// <param name="EffectVisual">Visual embedded layer for the visuals renders (store rendered visuals)</param>
        /// <param name="engine">Source core effect engine</param>
        public AutoPixelRenderer(PixelMapEffectVisual EffectVisual, EffectEngine engine)
        {
            // Both renderers share the same effect visual and engine, so only one may drive the
            // visual at a time. Switching goes through OnRendererChanged to stop the old renderer
            // first.
            renderers = new Dictionary<PixelMapViewerRenderers, IPixelViewerMapRenderer>();
            this.Engine = engine;

            renderers.Add(PixelMapViewerRenderers.PixelMapViewer, new PixelMapViewerRenderer(EffectVisual, this.Engine));
            renderers.Add(PixelMapViewerRenderers.PixelMapRenderer, new PixelMapBitmapMapRenderer(EffectVisual, this.Engine));

            // Starts on the visual tree renderer. The first Render call moves to the bitmap
            // renderer if the source already has animations.
            currentRenderer = PixelMapViewerRenderers.PixelMapViewer;
        }

        public void Render(TimeSpan timespan)
        {
            // The mode is checked on every frame so that adding or removing animations switches
            // the renderer without an explicit call.
            ShouldSwitchRenderer();

            renderers[currentRenderer].Render(timespan);
        }

        public void Stop()
        {
            renderers[currentRenderer].Stop();
        }

        public void Start()
        {
            renderers[currentRenderer].Start();
        }

        private void OnRendererChanged(PixelMapViewerRenderers newRenderer)
        {
            //Stop old one, Start New One
            //No need to apply current renderTarget to the other render, the auto speed is efficient enough to re-render the visuals on a switch without loosing performance.
            Stop();

            renderers[newRenderer].Start();
        }

        public void SetRenderer(PixelMapViewerRenderers newRenderer)
        {
            if (newRenderer == PixelMapViewerRenderers.Auto)
            {
                AutoSwitchRenderer = true;
                return;
            }

            OnRendererChanged(newRenderer);

            currentRenderer = newRenderer;
            // Once a renderer is chosen explicitly, automatic switching stays off until Auto is
            // requested again.
            AutoSwitchRenderer = false;
        }

        bool AutoSwitchRenderer = true;

        /// <summary>
        /// I really hate doing this, this is not the MVVM way, but it works and we have time constraints with this project, to do this 100% clean we would stem away radically from the PixelMapViewer architecture and use the effect it as passthrough container.
        /// We will see what the future brings.
        /// </summary>
        EffectInfo Source { get { return (EffectInfo)Engine.Source; } }

        /// <summary>
        /// Logic to autoswitch renderer: animated effects use the bitmap renderer, all others the visual tree renderer.
        /// </summary>
        private void ShouldSwitchRenderer()
        {
            if (AutoSwitchRenderer)
            {
                // A null source counts as not animated and selects the visual tree renderer.
                PixelMapViewerRenderers mode = Source != null && Source.Animations.Count > 0 ? PixelMapViewerRenderers.PixelMapRenderer : PixelMapViewerRenderers.PixelMapViewer;

                if (mode != currentRenderer)
                {
                    OnRendererChanged(mode);
                    currentRenderer = mode;
                }
            }
        }

        /// <summary>
        /// What counts as selected depends on the active renderer. The bitmap renderer ignores the
        /// hit visual and returns the whole effect source.
        /// </summary>
        public ElementInfo Selected(PixelMapElementVisual elementVisual )
        {
            return renderers[currentRenderer].Selected(elementVisual);
        }


        /// <summary>
        /// Only the bitmap renderer has a pixel size; requests naming any other renderer are
        /// ignored.
        /// </summary>
        public void SetRenderSize(PixelMapViewerRenderers renderType, int width, int height)
        {
            if (renderType == PixelMapViewerRenderers.PixelMapRenderer)
            {
                ((PixelMapBitmapMapRenderer)renderers[renderType]).SetRenderSize( width, height);
            }
        }

        /// <summary>
        /// Set the image source to be used for new visuals being rendered
        /// </summary>
        IPixelMapperGraphic imageFetcher;
        public IPixelMapperGraphic GraphicsSource
        {
            get { return imageFetcher; }
            set
            {
                // Only the bitmap renderer receives the graphics source here; the visual tree
                // renderer reads it from the shared effect visual.
                if (imageFetcher != value)
                {
                    imageFetcher = value;
                    ((PixelMapBitmapMapRenderer)renderers[PixelMapViewerRenderers.PixelMapRenderer]).GraphicsSource = value;
                }
            }
        }
    }
}
