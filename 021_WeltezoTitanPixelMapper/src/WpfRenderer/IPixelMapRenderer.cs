using System;
using Weltezo.Acw.Titan.PixelMapper;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Mapper;

namespace Weltezo.Titan.PixelMapper.WpfRenderer
{
    /// <summary>
    /// Renders an effect at a pixel size, frame by frame, and gives the colour of a pixel of the
    /// last frame.
    /// </summary>
    public interface IPixelMapRenderer : IDisposable
    {
        void SetRenderSize(int width, int height);

        void RenderFrame(TimeSpan timeSpan);

        void GetPixelValue(PixelMapPoint point, IPixelMapBlend blend, ref PixelMapValue value, double redMult, double greenMult, double blueMult);

        byte[] GetLastRenderedFrame();

        EffectSpeedSource SpeedSource { get; set; }

        double SpeedScale { get; set; }

        float MasterBPM { get; set; }

        IPixelMapperGraphic GraphicsSource { get; set; }
    }
}
