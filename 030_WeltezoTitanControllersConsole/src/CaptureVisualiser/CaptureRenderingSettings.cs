/*
 * Holds one rendering quality level and offers four presets for it, and the private setter forces
 * Simple quality whenever the system reports a low-performance graphics card.
 */
using System;
using static Capture.Component;

namespace Weltezo.Titan.Controllers.Console.CaptureVisualiser
{
    public class CaptureRenderingSettings
    {
        #region Public properties

        /// <summary>
        /// Each preset getter builds a new instance on every read, so the graphics-card check runs
        /// at that moment and callers never share one object.
        /// </summary>
        public static CaptureRenderingSettings SimpleSettings => new CaptureRenderingSettings
        {
            Quality = CCRenderingQuality.Simple
        };

        public static CaptureRenderingSettings LowSettings => new CaptureRenderingSettings
        {
            Quality = CCRenderingQuality.Performance
        };

        public static CaptureRenderingSettings MediumSettings => new CaptureRenderingSettings
        {
            Quality = CCRenderingQuality.Balanced
        };

        public static CaptureRenderingSettings HighestSettings => new CaptureRenderingSettings
        {
            Quality = CCRenderingQuality.Quality
        };

        public CCRenderingQuality Quality
        {
            get => quality;
            private set
            {
                // On a weak card any requested level becomes Simple, so HighestSettings.Quality
                // reads Simple there.
                if (SystemController.SystemHasLowPerformanceGraphicsCard())
                {
                    quality = CCRenderingQuality.Simple;
                    return;
                }

                quality = value;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// The default applies when no preset sets a value, and it bypasses the graphics-card
        /// check, which only the setter runs.
        /// </summary>
        private CCRenderingQuality quality = CCRenderingQuality.Balanced;

        #endregion
    }
}
