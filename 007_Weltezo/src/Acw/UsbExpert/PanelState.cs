/*
 * Flags in which Normal is zero and the others are single bits, so states combine; Error|Reset is
 * 10.
 */
using System;

namespace Weltezo.Acw.UsbExpert
{
    [Flags]
    public enum PanelState
    {
        Normal = 0,
        Unattached = 1<<0,
        Error = 1<<1,
        NotResponding = 1 << 2,
        Reset = 1<<3,
        BootMode = 1 << 4,
        IdError = 1 << 5,
        FailedTimeSync = 1 << 6
    }
}
