using Weltezo.Acw.Titan;

namespace Weltezo.Titan.Controllers.Info
{
    /// <summary>
    /// State information relating to a bitmap/swatch.
    /// </summary>
    public class SwatchStateInfo : StateInfo
    {
        /// <summary>
        /// Gets or sets the unique ID for this swatch.
        /// </summary>
        public int SwatchId { get; set; }

        /// <summary>
        /// Gets or sets the bitmap for this swatch.
        /// </summary>
        public AcwBitmap Swatch { get; set; }
    }
}
