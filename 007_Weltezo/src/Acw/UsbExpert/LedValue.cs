/*
 * Marks an LED reading as its own serializable type, adding nothing to PanelItemValue.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.UsbExpert
{
    [DataContract]
    public class LedValue : PanelItemValue
    {
        public LedValue()
        {
        }

        public LedValue(int panelId, int itemId, int value)
            : base(panelId, itemId, value)
        {
        }
    }
}
