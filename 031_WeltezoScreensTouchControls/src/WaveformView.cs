/*
 * Draws a track waveform, given as byte pairs, into a frozen bitmap with beat markers, shows it in
 * an Image on this Canvas and moves a white playhead to follow the playback time. Changes to zoom,
 * waveform or beat data, to size and to visibility call DrawWaveform. It captures the property
 * values and queues the render on renderQueue. SetWaveformImage then swaps the image in on the
 * dispatcher thread and calls UpdateTime. In center mode the image scrolls under a fixed middle
 * playhead; otherwise the whole track is fitted to the width and the playhead moves across it.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using LXProtocols.TCNet;
using SysColors = System.Drawing.Color;

namespace Weltezo.Screens.Touch.Controls
{
    internal class WaveformView : Canvas
    {
        /// <summary>
        /// Two pixels wide and the full height once an image is set; its Canvas.Left is set by
        /// UpdateTime.
        /// </summary>
        private readonly Rectangle playHead = new Rectangle();
        /// <summary>
        /// Every render request goes through this queue under the single key 1.
        /// </summary>
        private readonly InvokeQueue renderQueue = new InvokeQueue();

        public static readonly DependencyProperty CenterModeProperty
            = DependencyProperty.Register("CenterMode", typeof(bool), typeof(WaveformView));

        public static readonly DependencyProperty TimeProperty =
            DependencyProperty.Register("Time", typeof(TimeSpan), typeof(WaveformView),
                new PropertyMetadata(TimePropertyChanged));

        public static readonly DependencyProperty TotalTimeProperty =
            DependencyProperty.Register("TotalTime", typeof(TimeSpan), typeof(WaveformView),
                new PropertyMetadata(TimePropertyChanged));

        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(PioneerDJZoomMode),
                typeof(WaveformView), new PropertyMetadata(PioneerDJZoomMode.Percent100, ZoomPropertyChanged));

        public static readonly DependencyProperty WaveformDataProperty =
            DependencyProperty.Register("WaveformData", typeof(IList<byte>),
                typeof(WaveformView), new PropertyMetadata(new byte[0], WaveformDataPropertyChanged));

        public static readonly DependencyProperty BeatDataProperty =
            DependencyProperty.Register("BeatData", typeof(IList<AcwBeatData>),
                typeof(WaveformView), new PropertyMetadata(new AcwBeatData[0], BeatDataPropertyChanged));

        private System.Windows.Controls.Image WaveformImage = new System.Windows.Controls.Image();

        /// <summary>
        /// Matches PioneerTicksPerFrame: 66666 ticks is about 6.67 ms per byte pair, and 1 / 6.67
        /// ms gives 0.15 pairs per ms, so UpdateTime's offsets line up with the rendered columns.
        /// </summary>
        private const double FramesPerMs = 0.15;
        private const int    PioneerTicksPerFrame = 66666;
        private const double BigWaveformMultiplier = 5.66;

        public WaveformView()
        {
            // The defaults are empty arrays here, so this render yields no bitmap and the image
            // starts cleared.
            DrawWaveform();

            SizeChanged += waveFormView_SizeChanged;
            IsVisibleChanged += waveFormView_VisibleChanged;
            SnapsToDevicePixels = true;
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
            // The image is added before the playhead, so the playhead draws on top of it.
            Children.Add(WaveformImage);
            Children.Add(playHead);
        }

        private void waveFormView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawWaveform();
        }

        private void waveFormView_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DrawWaveform();
        }

        private void DrawWaveform()
        {
            // Dependency properties are read here, before queueing, and the captured values are
            // passed to the queued render.
            var waveData = (byte[])WaveformData;
            var beatData    = (AcwBeatData[])BeatData;
            var center      = CenterMode;
            var zoom        = (int)Zoom;

            renderQueue.UniqueInvoke(1, new Action(() =>
            {
                var image = RenderWaveform(
                    waveData, ActualWidth, ActualHeight, center, beatData, zoom);
                SetWaveformImage(image);
            }));
        }

        private void SetWaveformImage(RenderTargetBitmap bmp)
        {
            if (Dispatcher.CheckAccess())
            {
                // A null bitmap comes from null waveform data or a zero-sized render, and it
                // clears the shown image.
                if (bmp == null)
                {
                    WaveformImage.Source = null;
                    return;
                }

                // Convert Renderbitmap to WPF bitmapsource so it doesn't attempt to read from the
                // rendertarget later on.
                var image = new BitmapImage();
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bmp));
                using (var memory = new MemoryStream())
                {
                    encoder.Save(memory);
                    memory.Seek(0, SeekOrigin.Begin);
                    image.BeginInit();
                    // OnLoad decodes the whole PNG during EndInit, so the MemoryStream can be
                    // disposed when the using block ends.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = memory;
                    image.EndInit();
                }

                WaveformImage.Source = image;
                playHead.Width = 2;
                playHead.Height = ActualHeight;
                playHead.Fill = Brushes.White;

                // The new image has Canvas.Left unset, so it must be positioned again for the
                // current time.
                UpdateTime();
            }
            else
            {
                // Calls from off the UI thread come back here through the dispatcher, which then
                // takes the branch above.
                Dispatcher.BeginInvoke(new Action(() => SetWaveformImage(bmp)));
            }
        }
        private RenderTargetBitmap RenderWaveform(byte[] waveformData, double actualWidth,
                                                  double actualHeight, bool centerMode,
                                                  AcwBeatData[] beatData, int zoom)
        {
            if (waveformData == null)
                return null;

            if (waveformData.Length % 2 != 0)
                throw new ApplicationException("Waveform bytes in invalid format");

            // In center mode each pair is zoom × 0.01 pixels wide and the bitmap grows with the
            // track. When fitted, an 800 px view with 1600 bytes (800 pairs) gives 1 px per pair.
            var widthPerLoc = (double)zoom * 0.01;

            // We'll redraw the waveform to fit the view
            if (!centerMode)
                widthPerLoc = actualWidth / (waveformData.Length / 2.0);

            var visual = new DrawingVisual();
            var drawingContext = visual.RenderOpen();

            double widthToRenderAt = 0;
            TimeSpan timeStamp = new TimeSpan();
            int beat = 0;
            Rect beatLocation = new Rect();
            Rect rect = new Rect();
            // In each pair the first byte sets the colour and the second the bar height. timeStamp
            // advances one frame per pair, so at most one beat marker is drawn per column.
            for (int i = 0 ; i < waveformData.Length - 1 ; i += 2)
            {
                //Draw Beat Line
                if (beatData != null && beatData.Length > beat && beatData[beat]?.BeatTimeStamp <= timeStamp)
                {
                    // Beat markers are 1 px wide and 10% of the height, drawn once at the top and
                    // once at the bottom, 10 px right of the column. DuBeat markers are white and
                    // the others are red.
                    beatLocation.Location = new System.Windows.Point(widthToRenderAt + 10, 0);
                    beatLocation.Width = 1;
                    beatLocation.Height = actualHeight * .1;
                    //Dubeat line
                    if (beatData[beat]?.BeatType == BeatTypes.DuBeat)
                    {
                        drawingContext.DrawRectangle(System.Windows.Media.Brushes.White, null, beatLocation);
                        beatLocation.Location = new System.Windows.Point(widthToRenderAt + 10, actualHeight - beatLocation.Height);
                        drawingContext.DrawRectangle(System.Windows.Media.Brushes.White, null, beatLocation);
                    }
                    else
                    {
                        drawingContext.DrawRectangle(System.Windows.Media.Brushes.Red, null, beatLocation);
                        beatLocation.Location = new System.Windows.Point(widthToRenderAt + 10, actualHeight - beatLocation.Height);
                        drawingContext.DrawRectangle(System.Windows.Media.Brushes.Red, null, beatLocation);
                    }
                    beat++;
                }

                // In center mode i starts at 1, so the pairs become (odd, even): with 6 bytes,
                // heights come from bytes 2 and 4 and colours from bytes 1 and 3, giving two
                // columns instead of three.
                if (centerMode && i == 0)
                    i++;

                var height = (actualHeight * (waveformData[i+1] / 255.0f));
                if (centerMode)
                    height = height * BigWaveformMultiplier * 0.8;

                double yPos = actualHeight - height;

                // Halving the leftover space centres the bar vertically; in fitted mode bars stand
                // on the bottom edge.
                if (centerMode)
                    yPos = yPos / 2;

                rect.Location = new System.Windows.Point(widthToRenderAt, yPos);
                rect.Width = widthPerLoc;
                rect.Height = height;

                float low = waveformData[i] / 255.0f;

                // A colour byte of 0 gives RGB (0,100,255), and 255 gives (100,200,230).
                var r = (int) (100 * low);
                var g = (int) (100 * low) + 100;
                var b = (int)(255 - 25 * low);

                drawingContext.DrawRectangle(new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)r, (byte)g, (byte)b)), null,
                    rect);

                widthToRenderAt += widthPerLoc;
                timeStamp += new TimeSpan(PioneerTicksPerFrame);
            }

            drawingContext.Close();

            RenderTargetBitmap bitmap = null;

            // Empty data, or a height of 0 before layout, leaves this null, which clears the
            // image.
            if (widthToRenderAt > 0d && actualHeight > 0)
            {
                bitmap = new RenderTargetBitmap((int)widthToRenderAt,
                                                (int)actualHeight,
                                                96,
                                                96,
                                                PixelFormats.Pbgra32);
                bitmap.Render(visual);
                // Freezing the bitmap lets it be handed from the render call to the dispatcher
                // thread.
                bitmap.Freeze();
            }

            return bitmap;
        }

        /// <summary>
        /// It has no change callback, so a new value only takes effect at the next redraw.
        /// </summary>
        public bool CenterMode
        {
            get => (bool)GetValue(CenterModeProperty);
            set => SetValue(CenterModeProperty, value);
        }

        public TimeSpan Time
        {
            get => (TimeSpan)GetValue(TimeProperty);
            set => SetValue(TimeProperty, value);
        }

        public TimeSpan TotalTime
        {
            get => (TimeSpan)GetValue(TotalTimeProperty);
            set => SetValue(TotalTimeProperty, value);
        }

        private static void TimePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Both Time and TotalTime use this callback, so a change to either moves the playhead.
            if (dependencyObject is WaveformView wfv)
                wfv.UpdateTime();
        }

        private void UpdateTime()
        {
            var mid = ActualWidth / 2;

            // Nothing moves while TotalTime is zero, which also avoids dividing by it, or while
            // Time is past the end.
            if (TotalTime.TotalMilliseconds < Time.TotalMilliseconds
                || TotalTime.TotalMilliseconds == 0
                || WaveformImage == null)
                return;

            if (CenterMode)
            {
                // The TotalTime factors cancel, leaving Time in ms × 0.15. For example, 10 s gives
                // 1500 columns, and at zoom value 100 that is 1500 px.
                double leftPos = TotalTime.TotalMilliseconds *
                                 (Time.TotalMilliseconds / TotalTime.TotalMilliseconds) * FramesPerMs;

                var multi = 0.01 * (int)Zoom;

                leftPos *= multi;

                // The image shifts left so the current column sits under the playhead fixed at the
                // horizontal middle.
                SetLeft(WaveformImage, mid - leftPos - 5);
                SetLeft(playHead, mid);
            }
            else
            {
                // In fitted mode the playhead moves with the elapsed fraction: 30 s of 120 s on an
                // 800 px view puts it at 200 px.
                SetLeft(playHead, ActualWidth*(Time.TotalMilliseconds / TotalTime.TotalMilliseconds));
            }
        }

        public PioneerDJZoomMode Zoom
        {
            get => (PioneerDJZoomMode)GetValue(ZoomProperty);
            set => SetValue(ZoomProperty, value);
        }

        private static void ZoomPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            // A zoom change alters the column width, so the whole bitmap is rendered again.
            if (dependencyObject is WaveformView wfv)
                wfv.DrawWaveform();
        }
        public IList<byte> WaveformData
        {
            get => (byte[])GetValue(WaveformDataProperty);
            set => SetValue(WaveformDataProperty, value);
        }

        private static void WaveformDataPropertyChanged(DependencyObject dependencyObject,
             DependencyPropertyChangedEventArgs e)
        {
            // New waveform bytes trigger a full re-render, and the result arrives through
            // SetWaveformImage.
            if (dependencyObject is WaveformView wfv)
                wfv.DrawWaveform();
        }
        public IList<AcwBeatData> BeatData
        {
            get => (AcwBeatData[])GetValue(BeatDataProperty);
            set => SetValue(BeatDataProperty, value);
        }

        private static void BeatDataPropertyChanged(DependencyObject dependencyObject,
                     DependencyPropertyChangedEventArgs e)
        {
            // New beat data redraws the markers, which are part of the same bitmap as the
            // waveform.
            if (dependencyObject is WaveformView wfv)
                wfv.DrawWaveform();
        }
    }
}
