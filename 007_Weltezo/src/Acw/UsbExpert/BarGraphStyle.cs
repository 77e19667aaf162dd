/*
 * Byte-sized bar graph styles; Normal, being zero, is the default.
 */
namespace Weltezo.Acw.UsbExpert
{
    public enum BarGraphStyle : byte
    {
        Normal,
        Inverted,
        Jog
    }
}
