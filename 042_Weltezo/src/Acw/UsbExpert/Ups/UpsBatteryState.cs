/*
 * Battery states from a UPS; None is -1, so default(UpsBatteryState) is Reset rather than None.
 */
namespace Weltezo.Acw.UsbExpert.Ups {

    internal enum UpsBatteryState {
        None = -1,
        Reset = 0,
        Fault = 1,
        NoLoad = 2,
        Charging = 3,
        Ok = 4,
        Low = 5,
        Critical = 6,
    }
}
