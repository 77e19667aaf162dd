using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Weltezo.Titan.PixelMapper.Mapper;
using Weltezo.Titan.PixelMapper.Engine;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.General.WpfControlLibrary.Effects;
using Weltezo.General.Utilities;
using Weltezo.Acw.Titan.PixelMapper;

namespace Weltezo.Titan.PixelMapper.WpfRenderer
{
    /// <summary>
    /// Renders an effect Pixel Map efficiently as a Bitmap. Optimal for many effect elements.
    /// Embeds a Visual child containing Diagnositic information and attributes to the PixelMap.
    /// </summary>
    internal class PixelMapBitmapMapRenderer : IPixelViewerMapRenderer
    {
        private PixelMapEffectVisual EffectVisual;
        private PixelMapRenderer pixelMapRenderer;
        public const PixelMapViewerRenderers renderType = PixelMapViewerRenderers.PixelMapRenderer;

        public PixelMapBitmapMapRenderer(PixelMapEffectVisual effectVisual, EffectEngine effectEngine)
        {
            EffectVisual = effectVisual;
            // The engine created by this constructor is replaced straight away by the shared
            // engine, so this renderer draws whatever effect that engine holds.
            pixelMapRenderer = new PixelMapRenderer(null, null);
            pixelMapRenderer.Engine = effectEngine;
        }

        public void Render(TimeSpan timespan)
        {
            pixelMapRenderer.RenderFrame(timespan);

            // Unit rectangle: the surrounding container transform scales the 0..1 space up to the
            // control size.
            using (DrawingContext dc = EffectVisual.RenderOpen())
            {
                //The EffectVisual extends to the width / height of the SCONTENT- so stretch to fit in the scand view mode.
                dc.DrawImage(pixelMapRenderer.RenderTarget, new Rect(0, 0, 1, 1));
            }
        }

        public void SetRenderSize(int width, int height)
        {
            pixelMapRenderer.SetRenderSize(width, height);
        }

        public void Stop()
        {
            //Clear the bitmap frame- this makes it transparent so renders as nothing over the display.
            pixelMapRenderer.RenderTarget.Clear();
        }

        /// <summary>
        /// Nothing to restart, because Render repaints the whole bitmap on every frame.
        /// </summary>
        public void Start()
        {
        }

        public ElementInfo Selected(PixelMapElementVisual elementVisual)
        {
            // The bitmap has no per-shape visuals, so a click always reports the current effect.
            return pixelMapRenderer.Engine.Source;
        }
        /// <summary>
        /// The IPixelMapperGraphic container to fetch graphics we want to render with
        /// </summary>
        IPixelMapperGraphic imageFetcher;
        public IPixelMapperGraphic GraphicsSource
        {
            get { return imageFetcher; }
            set
            {
                if (imageFetcher != value)
                {
                    imageFetcher = value;
                    pixelMapRenderer.GraphicsSource = value;
                }
            }
        }
    }

}
