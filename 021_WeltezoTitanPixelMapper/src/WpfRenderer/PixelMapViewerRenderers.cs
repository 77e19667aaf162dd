using System;
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Titan.PixelMapper.WpfRenderer
{
    /// <summary>
    /// How a PixelMapViewer draws: as a tree of WPF visuals, as a rendered bitmap, or switching
    /// between the two as the effect needs.
    /// </summary>
    public enum PixelMapViewerRenderers
    {
        Auto,
        PixelMapViewer,
        PixelMapRenderer
    }

    /// <summary>
    /// One way of drawing the viewer's effect: driven each frame, stopped and started as the
    /// viewer switches, and telling which element a click on a visual picked.
    /// </summary>
    internal interface IPixelViewerMapRenderer
    {
        void Render(TimeSpan timespan);

        void Stop();

        void Start();

        ElementInfo Selected(PixelMapElementVisual elementVisual);
    }
}
