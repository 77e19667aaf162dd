/*
 * Panel error codes with explicit values, so reordering the members keeps each numeric code.
 */
namespace Weltezo.Acw.UsbExpert
{
    public enum PanelErrorCodes
    {
        TimestampRollover = 0,
        DMXRxBufferOverrun = 1,
        DMXRxAlternateStartCode = 2,
        DMXSyncTimeout = 3,
        DMXSyncSuperTimeout = 4,
        UARTRxError = 5,
        DMXRxFrameOverflow = 6,
        FaderCalibrationError = 7,
    }

}
