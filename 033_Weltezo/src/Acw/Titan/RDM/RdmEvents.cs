/*
 * Names the RDM notification kinds; its one member, valued zero, matches OnDeviceInfoUpdated.
 */
namespace Weltezo.Acw.Titan.RDM
{
    public enum RdmEvents
    {
        DeviceInfoUpdated = 0
    }
}
