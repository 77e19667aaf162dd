/*
 * Handler for one UsbPanelItem-derived value, used by Boot's progress events.
 */
namespace Weltezo.Acw.UsbExpert
{
    public delegate void PanelItemEventHandler<TValue>(TValue value) where TValue : UsbPanelItem;
}
