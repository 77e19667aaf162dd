/*
 * Passed to IPanels.CalibrateFader; NoOperation, being zero, is the default.
 */
namespace Weltezo.Acw.UsbExpert
{
    public enum CalibrationMode
    {
        NoOperation,
        StoreCalibration,
        ResetCalibration
    }
}
