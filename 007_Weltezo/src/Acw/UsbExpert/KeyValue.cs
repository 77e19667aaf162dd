/*
 * Marks a key reading as its own serializable type. All its data and behaviour come from
 * PanelItemValue.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.UsbExpert
{
    [DataContract]
    public class KeyValue : PanelItemValue
    {
        public KeyValue()
        {
        }

        public KeyValue(int panelId, int itemId, int value)
            : base(panelId, itemId, value)
        {
        }
    }
}
