/*
 * Batch handler with a sender that takes any IEnumerable, not only a List.
 */
using System.Collections.Generic;

namespace Weltezo.Acw.UsbExpert
{
    public delegate void PanelItemsWithSenderEventHandler<TValue>(object sender, IEnumerable<TValue> value) where TValue : UsbPanelItem;
}
