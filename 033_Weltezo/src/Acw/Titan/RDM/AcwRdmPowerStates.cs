// ReSharper disable InconsistentNaming

namespace Weltezo.Acw.Titan.RDM
{
    public enum AcwRdmPowerStates
    {
        Off = 0,
        Shutdown = 1,
        Standby = 2,
        /// <summary>
        /// Normal is fixed at 65535, not 3, so conversions must use that number.
        /// </summary>
        Normal = 65535
    }
}
