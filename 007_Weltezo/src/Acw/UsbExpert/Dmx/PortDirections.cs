/*
 * Lists the three modes a port can take.
 */
namespace Weltezo.Acw.UsbExpert.Dmx
{
    public enum PortDirections
    {
        /// <summary>
        /// Being zero, this is the default value of the enum.
        /// </summary>
        Disabled = 0,
        Input = 1,
        Output = 2
    }
}
