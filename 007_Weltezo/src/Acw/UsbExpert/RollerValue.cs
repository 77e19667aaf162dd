/*
 * Marks a roller reading as its own serializable type. Its ids, value and token all come from
 * PanelItemValue.
 */
using System.Runtime.Serialization;

namespace Weltezo.Acw.UsbExpert
{
    [DataContract]
    public class RollerValue : PanelItemValue
    {
        public RollerValue()
        {
        }

        public RollerValue(int panelId, int itemId, int value)
            : base(panelId, itemId, value)
        {
        }
    }
}
