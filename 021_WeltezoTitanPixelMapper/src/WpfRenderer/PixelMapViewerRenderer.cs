/*
 * Drives the shared effect visual directly in the visual tree. Start binds the visual to the
 * engine and Stop unbinds it. Render pre-paints the visual and then advances the engine each
 * frame. Selection returns the source of the element visual that was hit.
 */
using System;
using Weltezo.Titan.PixelMapper.Mapper;
using Weltezo.Titan.PixelMapper.Engine;
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Titan.PixelMapper.WpfRenderer
{
    /// <summary>
    /// Renders the provided WPF visual and tree to a visual, that is displayed inside a PixelMapViewer.
    /// </summary>
    internal class PixelMapViewerRenderer : IPixelViewerMapRenderer
    {
        private PixelMapEffectVisual EffectVisual;
        private EffectEngine Engine;
        public const PixelMapViewerRenderers renderType = PixelMapViewerRenderers.PixelMapViewer;

        public PixelMapViewerRenderer(PixelMapEffectVisual effectVisual, EffectEngine engine )
        {
            EffectVisual = effectVisual;
            this.Engine = engine; 
        }

        public void Render(TimeSpan timespan)
        {
            // Pre-paints before advancing the engine, the reverse of the bitmap renderer's order.
            EffectVisual.PrePaint();
            this.Engine.RenderFrame(timespan);
        }

        public void Stop()
        {
            EffectVisual.Element = null;
        }

        public void Start()
        {
            EffectVisual.Element = this.Engine;
        }

        public ElementInfo Selected(PixelMapElementVisual elementVisual )
        {
            // Expects a non-null element visual with an element; the hit visual is dereferenced
            // directly.
            return elementVisual.Element.Source;
        }
    }
}
