/*
 * Like PanelItemEventHandler, but it also passes the raising object.
 */
namespace Weltezo.Acw.UsbExpert
{
    public delegate void PanelItemWithSenderEventHandler<TValue>(object sender, TValue value) where TValue : UsbPanelItem;
}
