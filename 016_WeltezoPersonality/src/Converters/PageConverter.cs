using System.ComponentModel;

namespace Weltezo.Personality.Converters
{
    /// <summary>
    /// Wheel pages are one-based; the setters ignore a page below 1.
    /// </summary>
    public class PageConverter : Int32Converter
    {
    }
}
