/*
 * Renders an effect engine into a bitmap and keeps a byte copy of each frame for per-pixel colour
 * lookups. SetRenderSize must run before RenderFrame, since it creates the render target, the byte
 * buffer and the drawing that paints the effect visual through a brush. Each RenderFrame advances
 * the engine, binds the effect visual to it, and paints that visual into the render target. When
 * the effect has motion blur, the previous frame is blurred and laid underneath first.
 * GetPixelValue then reads colours from the copied bytes, and the speed settings are cached and
 * forwarded to whichever engine is assigned.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Weltezo.Acw.Titan.PixelMapper;
using Weltezo.General.Utilities;
using Weltezo.General.WpfControlLibrary.Effects;
using Weltezo.Titan.PixelMapper.Engine;
using Weltezo.Titan.PixelMapper.Info;
using Weltezo.Titan.PixelMapper.Mapper;

namespace Weltezo.Titan.PixelMapper.WpfRenderer
{
    /// <summary>
    /// Renders an effect engine into a bitmap, and samples the pixel colours of the last rendered frame.
    /// </summary>
    internal class PixelMapRenderer : IPixelMapRenderer, IDisposable
    {
        private EffectEngine engine;
        private EffectSpeedSource speedSource;
        /// <summary>
        /// Last frame's pixels, row by row, four bytes each in Pbgra32 order: blue, green, red,
        /// alpha.
        /// </summary>
        private byte[] pixelData;
        /// <summary>
        /// Draws the current render target through the motion blur effect; copyBackVisual draws the
        /// scratch buffer. Both are built together with the scratch buffer.
        /// </summary>
        private DrawingVisual previousVisual;
        private DrawingVisual copyBackVisual;
        private MotionBlurEffect previousVisualEffect;
        private int stride;
        private const int bytesPerPixel = 4;
        /// <summary>
        /// Created lazily on the first frame with motion blur and dropped on resize, so it always
        /// matches the render size.
        /// </summary>
        private RenderTargetBitmap ScratchBuffer;
        private IPixelMapperGraphic graphicsSource;
        /// <summary>
        /// Only SpeedScale is reapplied when a new engine is assigned; SpeedSource and MasterBPM
        /// reach an engine only when set while it is present.
        /// </summary>
        private double speedScale = 1.0;
        private float masterBPM = 60f;

        /// <summary>
        /// Either effect may be null. The bitmaps are not created until SetRenderSize is called.
        /// </summary>
        public PixelMapRenderer(EffectInfo effect, EffectInfo master)
        {
            EffectEngine effectEngine = new EffectEngine();
            effectEngine.MasterSource = master;
            effectEngine.Effect = effect;
            Engine = effectEngine;

            EffectVisual = new PixelMapEffectVisual();
            Visual = new DrawingVisual();
        }

        public void SetRenderSize(int width, int height)
        {
            RenderPixelWidth = width;
            RenderPixelHeight = height;
            RenderSizeChanged();
        }

        public int RenderPixelWidth { get; private set; }

        public int RenderPixelHeight { get; private set; }

        /// <summary>
        /// Recreate the pixel buffers and the brush painting the effect visual at the new size.
        /// </summary>
        private void RenderSizeChanged()
        {
            // For a width of 200, the stride is 800 bytes and pixelData holds 800 × height bytes.
            stride = RenderPixelWidth * bytesPerPixel;
            pixelData = new byte[bytesPerPixel * RenderPixelWidth * RenderPixelHeight];
            // At 96 DPI, one bitmap pixel equals one device-independent unit, so the drawing
            // rectangles below map straight onto pixels.
            RenderTarget = new RenderTargetBitmap(RenderPixelWidth, RenderPixelHeight, 96, 96, PixelFormats.Pbgra32);

            // A blurred frame from the old size cannot be reused, so the effect is detached and
            // disposed. The next blurred frame rebuilds the scratch buffer and both visuals at the
            // new size.
            if (ScratchBuffer != null)
            {
                previousVisual.Effect = null;
                previousVisualEffect.Dispose();
                ScratchBuffer.Freeze();
                ScratchBuffer = null;
            }

            using (DrawingContext dc = Visual.RenderOpen())
            {
                // The absolute 0..1 viewbox takes the effect visual's unit square and stretches it
                // with UniformToFill across the whole render size.
                VisualBrush brush = new VisualBrush(EffectVisual);
                brush.Stretch = Stretch.UniformToFill;
                brush.Viewbox = new Rect(0, 0, 1, 1);
                brush.ViewboxUnits = BrushMappingMode.Absolute;
                dc.DrawRectangle(brush, null, new Rect(-0.05, 0, RenderPixelWidth, RenderPixelHeight));
            }
        }

        protected PixelMapEffectVisual EffectVisual { get; set; }

        public RenderTargetBitmap RenderTarget { get; set; }

        public DrawingVisual Visual { get; set; }

        public EffectEngine Engine
        {
            get { return engine; }
            set
            {
                // A new engine picks up the cached speed scale; a null engine is stored without
                // it.
                if (value != null)
                {
                    value.SpeedScale = SpeedScale;
                }
                engine = value;
            }
        }

        public EffectSpeedSource SpeedSource
        {
            get { return speedSource; }
            set
            {
                speedSource = value;
                if (Engine != null)
                {
                    Engine.SpeedSource = value;
                }
            }
        }

        public double SpeedScale
        {
            get { return speedScale; }
            set
            {
                speedScale = value;
                if (Engine != null)
                {
                    Engine.SpeedScale = value;
                }
            }
        }

        public float MasterBPM
        {
            get { return masterBPM; }
            set
            {
                masterBPM = value;
                if (Engine != null)
                {
                    Engine.MasterBPM = value;
                }
            }
        }

        private double PixelToDouble(byte[] pixelData, int offset)
        {
            // Maps a byte to the range 0..1: 255 gives 1.0 and 128 gives about 0.502.
            return pixelData[offset] / 255.0;
        }

        public void RenderFrame(TimeSpan timeSpan)
        {
            // The engine advances first. The effect visual is rebuilt only when it is bound to a
            // different engine, and then pre-painted before the bitmap is drawn.
            Engine.RenderFrame(timeSpan);

            if (EffectVisual.Element != Engine)
            {
                EffectVisual.Element = Engine;
                EffectVisual.Render();
            }

            EffectVisual.PrePaint();
            PaintBitmap();
        }

        /// <summary>
        /// Paint the effect into the render target, blending in the previous frame when motion blur is applied.
        /// </summary>
        private void PaintBitmap()
        {
            // With no motion blur, the target is simply cleared and no scratch buffer is made.
            if (DoubleUtil.AreClose(0, Engine.Effect.MotionBlur))
            {
                RenderTarget.Clear();
            }
            else
            {
                if (ScratchBuffer == null)
                {
                    ScratchBuffer = new RenderTargetBitmap(RenderPixelWidth, RenderPixelHeight, 96, 96, PixelFormats.Pbgra32);

                    previousVisual = new DrawingVisual();
                    previousVisualEffect = new MotionBlurEffect();
                    previousVisual.Effect = previousVisualEffect;
                    // previousVisual and copyBackVisual reference the bitmaps themselves, so each
                    // later frame draws whatever they hold at that time.
                    using (DrawingContext dc = previousVisual.RenderOpen())
                    {
                        dc.DrawImage(RenderTarget, new Rect(0, 0, RenderPixelWidth, RenderPixelHeight));
                    }

                    copyBackVisual = new DrawingVisual();
                    using (DrawingContext dc = copyBackVisual.RenderOpen())
                    {
                        dc.DrawImage(ScratchBuffer, new Rect(0, 0, RenderPixelWidth, RenderPixelHeight));
                    }
                }

                // The order matters: the last frame is captured blurred into the scratch buffer
                // before the target is cleared, then copied back under the new frame.
                ScratchBuffer.Clear();
                previousVisualEffect.BlurAmount = Engine.Effect.MotionBlur;
                ScratchBuffer.Render(previousVisual);

                RenderTarget.Clear();
                RenderTarget.Render(copyBackVisual);
            }

            // The new frame is drawn over the cleared or blurred background, then copied out so
            // GetPixelValue sees this frame.
            RenderTarget.Render(Visual);
            RenderTarget.CopyPixels(pixelData, stride, 0);
        }

        public void GetPixelValue(PixelMapPoint point, IPixelMapBlend blend, ref PixelMapValue value, double redMult, double greenMult, double blueMult)
        {
            // Coordinates are truncated to integers; point (3, 2) at width 10 gives offset (2 × 10
            // + 3) × 4 = 92.
            int offset = ((int)point.Y * RenderPixelWidth + (int)point.X) * bytesPerPixel;

            // Before a size is set, or outside the buffer, the result is transparent black with
            // the flag false.
            if (pixelData == null || offset < 0 || offset + 3 >= pixelData.Length)
            {
                value.SetColour(0, 0, 0, 0, false);
                return;
            }

            // A blend replaces the bitmap sample: its colour is scaled by the multipliers and
            // flagged true.
            if (blend != null)
            {
                value.SetColour(blend.A, blend.R * redMult, blend.G * greenMult, blend.B * blueMult, true);
                return;
            }

            // Alpha, red, green and blue come from bytes +3, +2, +1 and +0. Pbgra32 stores the
            // colours premultiplied by alpha, and the multipliers are not applied on this path.
            value.SetColour(PixelToDouble(pixelData, offset + 3), PixelToDouble(pixelData, offset + 2), PixelToDouble(pixelData, offset + 1), PixelToDouble(pixelData, offset), false);
        }

        public void Dispose()
        {
            // Bitmaps are frozen and dropped, the blur effect is released as on resize, then the
            // effect visual and engine are disposed.
            if (RenderTarget != null)
            {
                RenderTarget.Freeze();
                RenderTarget = null;
            }

            if (ScratchBuffer != null)
            {
                ScratchBuffer.Freeze();
                ScratchBuffer = null;
                previousVisual.Effect = null;
                previousVisualEffect.Dispose();
            }

            EffectVisual.Dispose();
            EffectVisual.Element = null;

            Engine.Dispose();
            Engine = null;
        }

        /// <summary>
        /// Encode the last rendered frame as a PNG image.
        /// </summary>
        public byte[] GetLastRenderedFrame()
        {
            // Returns null before SetRenderSize or after Dispose, since no render target exists
            // then.
            if (RenderTarget != null)
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(RenderTarget));

                byte[] data;
                using (MemoryStream stream = new MemoryStream())
                {
                    encoder.Save(stream);
                    data = stream.ToArray();
                }
                return data;
            }
            return null;
        }

        public IPixelMapperGraphic GraphicsSource
        {
            get { return graphicsSource; }
            set
            {
                // The effect visual is updated only when the source actually changes.
                if (value != graphicsSource)
                {
                    graphicsSource = value;
                    EffectVisual.ImageFetcher = value;
                }
            }
        }
    }
}
