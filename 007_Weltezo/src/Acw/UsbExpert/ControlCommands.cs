/*
 * Commands for IHub.ControlCommand; None, being zero, is the default.
 */
namespace Weltezo.Acw.UsbExpert
{
    public enum ControlCommands
    {
        None,
        Calibrate
    }
}
