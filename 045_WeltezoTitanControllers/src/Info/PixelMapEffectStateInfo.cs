using System;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.PixelMapper;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// State for a pixel-map effect: the effect as the server last gave it and its latest preview
    /// image.
    /// </summary>
    public class PixelMapEffectStateInfo : StateInfo
    {
        /// <summary>
        /// Raised by OnPreviewUpdated after a new preview has been fetched.
        /// </summary>
        public event EventHandler PreviewUpdated;

        public AcwPixelMapEffectInformation EffectInfo { get; set; }

        public AcwBitmap Preview { get; set; }

        public void OnPreviewUpdated()
        {
            PreviewUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
