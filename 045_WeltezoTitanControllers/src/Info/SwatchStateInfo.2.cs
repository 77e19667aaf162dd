/*
 * Holds a swatch id and its bitmap, filled by the swatch controller.
 */
namespace Weltezo.Titan.Controllers.Info
{
    using Weltezo.Acw.Titan;

    public class SwatchStateInfo : StateInfo
    {
        public int SwatchId { get; set; }

        public AcwBitmap Swatch { get; set; }
    }
}
