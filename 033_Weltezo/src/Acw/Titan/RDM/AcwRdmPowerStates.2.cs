/*
 * Lists RDM power states; Normal is ushort.MaxValue, 65535, not 3.
 */
namespace Weltezo.Acw.Titan.RDM
{
    public enum AcwRdmPowerStates
    {
        Off = 0,

        Shutdown = 1,

        Standby = 2,

        Normal = ushort.MaxValue
    }
}
