/*
 * Handler for batches passed as a List, used by Audio's events.
 */
using System.Collections.Generic;

namespace Weltezo.Acw.UsbExpert
{
    public delegate void PanelItemsEventHandler<TValue>(List<TValue> values) where TValue : UsbPanelItem;
}
