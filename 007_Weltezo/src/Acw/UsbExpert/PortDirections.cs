/*
 * Used by IMidi.OpenMidiPort; Disabled, being zero, is the default.
 */
namespace Weltezo.Acw.UsbExpert
{
    public enum PortDirections
    {
        Disabled,
        Input,
        Output
    }
}
