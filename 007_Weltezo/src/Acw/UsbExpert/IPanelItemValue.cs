/*
 * Read-only COM view of one panel item's value, as returned by IPanelReader.
 */
using System.Runtime.InteropServices;

namespace Weltezo.Acw.UsbExpert
{
    [Guid("51332AFB-1629-471D-B123-A70D0318CFC5")]
    [ComVisible(true)]
    public interface IPanelItemValue
    {
        int PanelId { get; }
        int ItemId { get; }
        int Value { get; }
    }
}
