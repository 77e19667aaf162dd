/*
 * Strobe states; Off, being zero, is the default value.
 */
namespace Weltezo.Acw.UsbExpert
{
    public enum StrobeStates
    {
        Off,
        Flash,
        Pulse
    }
}
